/*
 * Keeps a stack of open IFocusable views so that Escape closes only the one pushed last. Views
 * push themselves when shown and remove themselves on close or destroy, as InfoPanelViewController
 * does, and Instance finds or creates the controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class FocusController : MonoBehaviour
{
	private static FocusController instance;
	private List<IFocusable> stack = new List<IFocusable>();

	public static FocusController Instance
	{
		get
		{
			if (instance == null) {
				instance = GameObject.FindObjectOfType(typeof(FocusController)) as FocusController;
				if (instance == null) {
					instance = new GameObject("FocusController").AddComponent<FocusController>();
				}
			}
			return instance;
		}
	}

	public void Push(IFocusable focusable)
	{
		// Removing first keeps one entry per view and moves a re-pushed view to the top.
		stack.Remove(focusable);
		stack.Add(focusable);
	}

	public void Remove(IFocusable focusable)
	{
		stack.Remove(focusable);
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Escape)) {
			// Drops views whose Unity objects were destroyed, which compare equal to null, before
			// picking the top one.
			stack.RemoveAll(f => (f as Object) == null);
			if (stack.Count > 0) {
				stack[stack.Count - 1].Close();
			}
		}
	}
}
