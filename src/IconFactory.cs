/*
 * Instantiates icon prefabs assigned in the inspector through static calls that locate the scene's
 * IconFactory.
 */
using UnityEngine;

public class IconFactory : MonoBehaviour 
{
    public Object moraleIconPrefab;
    public Object militiaIconPrefab;
    public Object deadGeneralIconPrefab;
    public Object sabotagedIconPrefab;
    public Object forcedAllianceIconPrefab;

    public static IconFactory Instance
    {
        // Searches the scene on every access and returns null if no IconFactory exists, so the
        // Create methods would throw.
        get { return FindObjectOfType(typeof(IconFactory)) as IconFactory; }
    }

    public static GameObject CreateMoraleIcon()
    {
        // The result is null if the assigned prefab is not a GameObject.
        return Instantiate(Instance.moraleIconPrefab) as GameObject;
    }

    public static GameObject CreateMilitiaIcon()
    {
        return Instantiate(Instance.militiaIconPrefab) as GameObject;
    }

    public static GameObject CreateDeadGeneralIcon()
    {
        return Instantiate(Instance.deadGeneralIconPrefab) as GameObject;
    }

    public static GameObject CreateSabotagedIcon()
    {
        return Instantiate(Instance.sabotagedIconPrefab) as GameObject;
    }

    public static GameObject CreateForcedAllianceIcon()
    {
        return Instantiate(Instance.forcedAllianceIconPrefab) as GameObject;
    }
}
