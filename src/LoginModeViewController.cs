/*
 * An empty MonoBehaviour: added as a component, it does nothing.
 */
using UnityEngine;

public class LoginModeViewController : MonoBehaviour
{
}
