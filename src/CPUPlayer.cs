using UnityEngine;

/// <summary>
/// Adds nothing to Player yet; both Unity callbacks are empty.
/// </summary>
public class CPUPlayer : Player {
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
