/*
 * Plays a forced-alliance card. A status message and sound run for 2.8 seconds, then a 0.2-second
 * scale-out tween plays, and only then does Execute add the card's player to the target's
 * PlayersUnavailableForAttack and remove the card. EndTurnAction clears that list when the target
 * ends a turn in an attack round.
 */
using UnityEngine;
using System.Collections;

public class ForceAllianceAction : PlayerAction {
	public AudioClip audioClip;
	
	private Player target;
	private Card card;
	
	public Player Target {
		get { return target; }
	}
	
	public void Init(int actionId, Player actionOrigin, Player target, Card card)	
	{
		Init(actionId, actionOrigin, PlayerActionType.FORCED_ALLIANCE_ACTION);
		this.card = card;
		this.target = target;
	}
	
	protected override void Execute() {
		target.PlayersUnavailableForAttack.Add(actionOrigin);	
		actionOrigin.Cards.Remove(card);
		base.Execute();
	}
	
	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());
	}

	private IEnumerator StartAnimations() {
		GameViewController gameViewController = FindObjectOfType(typeof(GameViewController)) as GameViewController;
		gameViewController.cardPlayedStatusMessage(CardType.FORCED_ALIANCE, actionOrigin,target);
		NGUITools.PlaySound(audioClip);
	
		yield return new WaitForSeconds(2.8f);
		TweenScale fadeout = GetComponent<TweenScale>();
		// Calling Play(false) runs this object's TweenScale in reverse, which acts as the fade-out
		// before the effect is applied.
		fadeout.Play(false);

		yield return new WaitForSeconds(0.2f);
		Execute();
	}
}
