/*
 * Base for input tools: OnEnable caches the game's active player in localPlayer and OnDisable
 * clears it, so overrides must call the base first.
 */
using UnityEngine;

public abstract class LocalPlayerTool : MonoBehaviour {
	public GameViewController gameViewController;
	protected Player localPlayer;
	
	public virtual void OnEnable()
	{
		localPlayer = gameViewController.Game.GetActivePlayer ();
	}

	public virtual void OnDisable()
	{
		localPlayer = null;
	}
	
	public abstract void UpdateUserInterface();
	
	public virtual void OnClose() {}
	
	public virtual void OnTap (Nation nation) {}
	
	public virtual void OnLongPress (Nation nation) {}

}
