/*
 * A component whose Hide deactivates its own object through NGUITools.
 */
using UnityEngine;

public class OverlayViewController : MonoBehaviour
{
	public void Hide()
	{
		NGUITools.SetActive(gameObject, false);
	}
}
