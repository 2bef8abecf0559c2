// Stand-in for the Flurry analytics plug-in: no analytics here, every call does nothing.
using System.Collections.Generic;

public class FlurryAgent
{
	public void onStartSession(string apiKey) { }
	public void onEndSession() { }
	public void logEvent(string eventId, Dictionary<string, string> parameters) { }
}
