/*
 * Allows one line per word by setting the label's line limit to its whitespace count plus one.
 */
using UnityEngine;
using System.Linq;

public class SplitLines : MonoBehaviour 
{
    UILabel label;
		
	void Start () 
    {
        label = GetComponent<UILabel>();
        int spaces = label.text.Count(char.IsWhiteSpace);
        label.maxLineCount = spaces + 1;
	}
}
