// Stand-in for the ads plug-in: no ads here.
public static class AdController
{
	public static void ShowInterstitial() { }
}
