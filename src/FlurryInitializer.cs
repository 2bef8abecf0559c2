/*
 * Opens an analytics session through FlurryAgent when the scene starts and closes it when the
 * application quits. The static LogEvent finds the live instance in the scene and sends events
 * through its agent.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlurryInitializer : MonoBehaviour {
	FlurryAgent flurryAgent;

	// Use this for initialization
	void Start () {
		flurryAgent = new FlurryAgent();
		flurryAgent.onStartSession ("YOUR_FLURRY_API_KEY");
	}
	
	
	public void OnApplicationQuit() {
		flurryAgent.onEndSession();
	}
	
	public static void LogEvent(string eventId, Dictionary<string, string> parameters) {
		FlurryInitializer flurryInit = FindObjectOfType (typeof(FlurryInitializer)) as FlurryInitializer;
		flurryInit.flurryAgent.logEvent (eventId, parameters);
	}
	
}
