/*
 * Turns NGUI press and drag events on the map into tap and long-press calls on the active player
 * tool. OnPress records the touch and resets the timers, and Update counts the hold. Once
 * initialHoldTime passes, a long press repeats every repeatPressTime until release. A quick
 * release without dragging sends one tap, while any drag cancels both. GenerateTouchEvent raycasts
 * the saved position onto the Map layer. It forwards only when the active player is local, a tool
 * is set and that player has no queued actions.
 */
using UnityEngine;

public class GameInputViewController : MonoBehaviour {
	
	public float repeatPressTime = 0.15f;
	public float initialHoldTime = 0.5f;
	public Camera camera2d;
	public GameViewController gameViewController;
	
	private bool isPressed;
	private bool held;
	private bool dragged;
	private float timeHeld;
	private float timeSinceLastTouchEvent;
	
	private Vector2 lastTouchPos;

	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		if (isPressed && !held) {
			this.timeHeld += Time.deltaTime;
			if (this.timeHeld > this.initialHoldTime) {
				this.held = true;
				// Priming the timer to the full interval fires the first long press in this same
				// frame. With the defaults, repeats come at 0.5s, then every 0.15s.
				this.timeSinceLastTouchEvent = this.repeatPressTime;
			}
		}
		
		if (held) {
			this.timeSinceLastTouchEvent += Time.deltaTime;
			
			if (this.timeSinceLastTouchEvent >= this.repeatPressTime) {
				GenerateTouchEvent(true);
				// Subtracting keeps the cadence even when a slow frame overshoots the interval.
				this.timeSinceLastTouchEvent -= this.repeatPressTime;
			}
		}
	}
	
	void OnPress(bool isDown) {
		if (isDown)
		{
			this.timeHeld = 0;
			this.isPressed = true;
			this.held = false;
			this.lastTouchPos = UICamera.currentTouch.pos;
			this.dragged = false;
		}
		else
		{
			this.isPressed = false;
			if (held)
			{
				// A release that ends a long press sends no tap.
				this.held = false;
				//ignore touch up after long press
				return;
			}
			this.lastTouchPos = UICamera.currentTouch.pos;
			if (!this.dragged)
			{
				// Held is always false at this point, so this sends a tap.
				GenerateTouchEvent(this.held);
			}
		}
	}
	
	void OnDrag(Vector2 delta)
	{
		// A drag clears the press state, so Update stops counting and the release sends nothing.
		held = false;
		isPressed = false;
		this.dragged = true;
	}
	
	private void GenerateTouchEvent(bool held)
	{
		Vector2 pos = this.lastTouchPos;
		Ray ray = camera2d.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
		RaycastHit hit;
		
		bool didHit = Physics.Raycast(ray, out hit, Mathf.Infinity, 1 << LayerMask.NameToLayer("Map"));
		if (didHit)
		{
			Nation nation = hit.transform.GetComponent<Nation>();
			// Falls back to the parent's Nation; if neither has one, the tool receives null.
			if (nation == null && hit.transform.parent != null)
			{
				nation = hit.transform.parent.GetComponent<Nation>();
			}
			if (gameViewController.IsPlayerLocal(this.gameViewController.Game.GetActivePlayer()) && gameViewController.playerTool != null && gameViewController.Game.GetActivePlayer().ActionQueue.Count == 0)
			{	
				if (held)
				{
					gameViewController.playerTool.OnLongPress(nation);
				}
				else
				{
					gameViewController.playerTool.OnTap(nation);
				}
			}
		}
	}
}
