/*
 * Starts the in-app store with BloodStoreAssets on load, keeps it across scenes and stops its
 * billing service when destroyed.
 */
using UnityEngine;
using com.soomla.unity;

public class StoreLoader : MonoBehaviour
{
    void Start()
    {
        DontDestroyOnLoad(gameObject);

        StoreController.Initialize(new BloodStoreAssets());

        StoreController.StartIabServiceInBg();
    }

    void OnDestroy()
    {
        StoreController.StopIabServiceInBg();
    }
}
