/*
 * Shows the current game's continents. Show rebuilds the grid with one copy of the cell prefab per
 * continent, lays the cells out, and pushes the view onto FocusController, so Escape or Close
 * hides the panel again.
 */
using UnityEngine;
using System.Collections.Generic;

public class InfoPanelViewController : MonoBehaviour, IFocusable
{
	public GameViewController gameViewController;
	public GameObject infoPanel;
	public UIGrid grid;
	public UnityEngine.Object cellPrefab;

	public void Show()
	{
		NGUITools.SetActive(infoPanel, true);
		// Children are copied out first because reparenting while iterating grid.transform would
		// change what is being walked. Detaching them also keeps old cells out of Reposition,
		// since Destroy only takes effect at the end of the frame.
		List<Transform> children = new List<Transform>();
		foreach (Transform child in grid.transform) {
			children.Add(child);
		}
		foreach (Transform child in children) {
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
		foreach (Continent continent in gameViewController.Game.map.continents) {
			GameObject go = UnityEngine.Object.Instantiate(cellPrefab) as GameObject;
			go.transform.parent = grid.transform;
			go.transform.localPosition = Vector3.zero;
			go.transform.localScale = Vector3.one;
			go.GetComponent<ContinentCell>().continent = continent;
		}
		grid.Reposition();
		FocusController.Instance.Push(this);
	}

	public void Close()
	{
		NGUITools.SetActive(infoPanel, false);
		FocusController.Instance.Remove(this);
	}

	void OnDestroy()
	{
		FocusController.Instance.Remove(this);
	}
}
