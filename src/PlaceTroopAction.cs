/*
 * Adds a number of troops to a nation and subtracts them from the origin player's reinforcement
 * pool, applying at once in Run after playing a sound.
 */
using UnityEngine;

public class PlaceTroopAction : PlayerAction {
	private int troops;
	private Nation location;

	public AudioClip audioClip;

	public void Init(int actionId, Player actionOrigin, Nation location, int troops) {
		base.Init(actionId, actionOrigin, PlayerActionType.ADD_REINFORCEMENT_ACTION);

		this.location	= location;
		this.troops		= troops;
	}

	protected override void Execute() {
		location.Troops += troops;
		actionOrigin.Reinforcements -= troops;

		base.Execute();
	}

	public override void Run() {
		base.Run();

		NGUITools.PlaySound(audioClip);
		// Execute runs synchronously, so the action is fully executed when Run returns.
		Execute();
	}
}
