/*
 * Base for player actions: Init records id, origin and type, Run sets Started, and Execute sets
 * FullyExecuted. Subclasses apply their change in an Execute override and call base.Execute, so
 * FullyExecuted turns true only once the game state has changed.
 */
using UnityEngine;

public class PlayerAction : MonoBehaviour {
	protected Player actionOrigin;
	protected bool started = false;
	protected bool fullyExecuted = false;
	protected int actionId;
	protected PlayerActionType type;

	public int ActionId {
		get {
			return actionId;
		}
	}

	public bool Started {
		get {
			return started;
		}
	}

	public bool FullyExecuted {
		get {
			return fullyExecuted;
		}
	}

	public PlayerActionType ActionType {
		get {
			return type;
		}
	}

	public Player ActionOrigin {
		get {
			return actionOrigin;
		}
	}

	public void Init(int actionId, Player actionOrigin, PlayerActionType type) {
		this.actionId		= actionId;
		this.actionOrigin	= actionOrigin;
		this.type			= type;
	}

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}

	/// <summary>
	/// Overrides call this first, so Started is true even while an animation delays Execute.
	/// </summary>
	public virtual void Run() {
		this.started = true;
	}

	/// <summary>
	/// Overrides call this last, after applying their change.
	/// </summary>
	protected virtual void Execute() {
		this.fullyExecuted = true;
	}
}
