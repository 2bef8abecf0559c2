/*
 * Requests a load of the named scene on every frame.
 */
using UnityEngine;

public class LoadLevel : MonoBehaviour 
{
    public string level;

    void Update ()
    {
        Application.LoadLevel(level);
    }
}
