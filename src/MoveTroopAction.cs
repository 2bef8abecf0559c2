/*
 * Moves troops between two nations as soon as the action is run, after playing a sound. No
 * ownership or troop-count checks are made here, so the count passed to the factory must already
 * be valid.
 */
using UnityEngine;

public class MoveTroopAction : PlayerAction {
	private Nation fromNation;
	private Nation toNation;
	private int troops;
	
	public AudioClip audioClip;
	
	public void Init(int actionId, Player actionOrigin, Nation fromNation, Nation toNation, int troops) {
		Init(actionId, actionOrigin, PlayerActionType.MOVE_TROOPS_ACTION);
		
		this.fromNation = fromNation;
		this.toNation = toNation;
		this.troops = troops;
	}
	
	protected override void Execute() {
		base.Execute();
		toNation.Troops += troops;
		fromNation.Troops -= troops;
		
		//Can only be moved from another nation in the fortify phase
		if (actionOrigin.PlayerPhase == PlayerPhase.FORTIFY) 
		{
			// The troops are counted on the destination nation, and only when they arrive during
			// the fortify phase.
			toNation.NumberOfTroopsReceivedThisRound += troops;
		}
	}
	
	public override void Run() {
		base.Run();
		NGUITools.PlaySound(audioClip);
		Execute();
	}
}
