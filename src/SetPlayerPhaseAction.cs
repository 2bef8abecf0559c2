/*
 * Sets the origin player's phase, applying at once in Run.
 */
using UnityEngine;

public class SetPlayerPhaseAction : PlayerAction {
	private PlayerPhase phase;

	public void Init(int actionId, Player actionOrigin, PlayerPhase phase) {
		base.Init(actionId, actionOrigin, PlayerActionType.SET_PLAYER_PHASE_ACTION);

		this.phase = phase;
	}

	protected override void Execute() {
		actionOrigin.PlayerPhase = phase;
		
		base.Execute();
	}

	public override void Run() {
		base.Run();
		Execute();
	}
}
