/*
 * Shows a continent's name and a bonus of half its nation count rounded down, so 7 nations show 3.
 */
using UnityEngine;

public class ContinentCell : MonoBehaviour {
	public Continent continent;
	public UILabel continentNameLabel;
	public UILabel continentBonusLabel;

	// Use this for initialization
	void Start () {
		continentNameLabel.text = continent.name;
		continentBonusLabel.text = Mathf.Floor(continent.nations.Count * 0.5f).ToString();
	}
}
