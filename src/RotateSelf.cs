using UnityEngine;

public class RotateSelf : MonoBehaviour {
	
	public float rotationDurationInSeconds;
	
	// Update is called once per frame
	void Update () {
		// One full turn per rotationDurationInSeconds. For example, a 2 s duration and a 0.5 s
		// frame give 360 * 0.25 = 90 degrees.
		transform.Rotate(0, 0, 360*(Time.deltaTime/rotationDurationInSeconds));
		
		
	}
}
