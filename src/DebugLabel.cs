/*
 * Writes a given string into the label of whichever DebugLabel the scene search finds, if any.
 */
using UnityEngine;

public class DebugLabel : MonoBehaviour
{
	public UILabel label;

	public DebugLabel()
	{

	}

	public static void Print(string s)
	{
		DebugLabel debugLabel = FindObjectOfType(typeof(DebugLabel)) as DebugLabel;
		if(debugLabel != null)
		{
			debugLabel.label.text = s;
		}
	}


}
