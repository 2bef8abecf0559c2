/*
 * Stores the selected segment and, on every set, even to the same index, sends functionName with
 * no argument to eventReceiver.
 */
using UnityEngine;

public class UISegmentedButton : MonoBehaviour
{
	public GameObject eventReceiver;
	public string functionName;

	private int selectedSegmentIdx;

	public int SelectedSegmentIdx
	{
		get { return selectedSegmentIdx; }
		set
		{
			selectedSegmentIdx = value;
			if (eventReceiver != null && !string.IsNullOrEmpty(functionName)) {
				eventReceiver.SendMessage(functionName);
			}
		}
	}
}
