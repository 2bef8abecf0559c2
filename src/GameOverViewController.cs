/*
 * Builds and slides in the game-over table. Show stores a close callback, rebuilds one
 * GameOverCell per player and enables the panel's collider. It then plays the tween forward and
 * takes focus. Close reverses all of that and calls the callback before releasing focus. The clip
 * area is sized from the screen against a 640-pixel design height.
 */
using UnityEngine;
using System.Collections.Generic;

public class GameOverViewController : MonoBehaviour, IFocusable {
	public UIGrid grid;
	public UnityEngine.Object cellPrefab;
	public GameViewController gvc;
	public TweenPosition tweenPosition;
	public UIPanel scrollViewContentsPanel;
	
	public delegate void OnGameOverDidClose();
	
	private bool initialized = false;
	private OnGameOverDidClose onGameOverDidClose;
	
	private void Initialize() 
	{
		float horzPadding = 20f;
		float cellHeight = 106f;
		float designedScreenHeight = 640;
		float scale = designedScreenHeight / Screen.height;
		// For a 1920x1080 screen the scale is 640/1080, giving 1137 - 40 = 1097. That exceeds
		// 1096, so it is clamped to 1096.
		int width = (int)(Screen.width * scale - horzPadding * 2);
		if (width > 1136f - horzPadding*2)
		{
			width = 1136 - (int)horzPadding * 2;
		}
		
		// Clips to a band 534 tall, centred at y = -267.
		this.scrollViewContentsPanel.clipRange = new Vector4(0, (-designedScreenHeight + cellHeight) * 0.5f, width, designedScreenHeight - cellHeight);

		// Children are copied first so detaching them does not alter the transform list being
		// walked. Detaching also removes them from the grid before the deferred Destroy, so
		// Reposition sees only new cells.
		List<Transform> children = new List<Transform>();
		foreach ( Transform child in this.grid.transform) {
			children.Add(child);
		}
		
		foreach ( Transform child in children) {
			child.parent = null;
			UnityEngine.Object.Destroy(child.gameObject);
		}
		
		List<Player> players = gvc.Game.Players;
		int idx = 0;
		foreach( Player player in players ) 
		{
			GameObject go = UnityEngine.Object.Instantiate(this.cellPrefab) as GameObject;
			go.name = idx + ". " + player.playerName;
			go.transform.parent = grid.transform;
			go.transform.localPosition = Vector3.zero;
			GameOverCell cell = go.GetComponent<GameOverCell>();
			cell.player = player;
			cell.gvc = gvc;
			// Parenting keeps the world scale, so the local scale is reset to the prefab's size.
			cell.transform.localScale = Vector3.one;
			cell.UpdateUI();
			idx++;
		}
		this.grid.Reposition();
		this.initialized = true;
	}
	
	public void Show(OnGameOverDidClose onGameOverDidClose) 
	{
		this.onGameOverDidClose = onGameOverDidClose;
		Initialize();
		this.tweenPosition.GetComponent<Collider>().enabled = true;
		this.tweenPosition.Play(true);
		FocusController.Instance.Push(this);
	}
	
	public void Close() 
	{
		this.tweenPosition.GetComponent<Collider>().enabled = false;
		this.tweenPosition.Play(false);
		// The callback runs before focus is released.
		if (this.onGameOverDidClose != null) {
			this.onGameOverDidClose();
		}
		FocusController.Instance.Remove(this);
	}

	private void OnDestroy()
	{
		FocusController.Instance.Remove(this);
	}
}
