/*
 * Plays a sabotage card against another player. Run posts a status message and animates the handle
 * sprites, then fades the object out. Execute, called at the end, increases the target's Sabotaged
 * counter and removes the card from the origin's hand.
 */
using UnityEngine;
using System.Collections;

public class SabotageAction : PlayerAction {
	public AudioClip audioClip;

	private Player target;
	private Card card;

	public Player Target {
		get {
			return target;
		}
	}

	public void Init(int actionId, Player actionOrigin, Player target, Card card) {
		base.Init(actionId, actionOrigin, PlayerActionType.SABOTAGE_ACTION);

		this.card	= card;
		this.target = target;
	}

	protected override void Execute() {
		// An increment, so repeated sabotage stacks.
		target.Sabotaged++;
		actionOrigin.Cards.Remove(card);

		base.Execute();
	}

	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());
	}

	private IEnumerator StartAnimations() {
		GameViewController viewController = FindObjectOfType(typeof(GameViewController)) as GameViewController;
		viewController.cardPlayedStatusMessage(CardType.SABOTAGE, actionOrigin, target);

		// Timeline: hide "handle down", wait 1 s, play the sound and swap to "handle down", hold
		// 1.8 s, fade 0.2 s, so Execute runs about 3 s after Run.
		transform.Find("handle down").gameObject.active = false;
		yield return new WaitForSeconds(1f);
		NGUITools.PlaySound(audioClip);

		transform.Find("handle up").gameObject.active = false;
		transform.Find("handle down").gameObject.active = true;

		yield return new WaitForSeconds(1.8f);

		// Needs a TweenScale on this object; Play(false) runs it in reverse to shrink the object
		// out.
		TweenScale fadeout = GetComponent<TweenScale>();
		fadeout.Play(false);

		yield return new WaitForSeconds(0.2f);
		Execute();
	}
}
