/*
 * Plays a steal card: after a door animation, Execute moves a chosen card from the target's hand
 * to the origin's hand and removes the played card.
 */
using UnityEngine;
using System.Collections;

public class StealCardAction : PlayerAction {
	public AudioClip audioClip;

	private Player target;
	private Card card;
	private Card cardToSteal;

	public Player Target {
		get {
			return target;
		}
	}

	public void Init(int actionId, Player actionOrigin, Player target, Card card, Card cardToSteal) {
		base.Init(actionId, actionOrigin, PlayerActionType.STEAL_CARD_ACTION);

		this.card		= card;
		this.target		= target;
		this.cardToSteal= cardToSteal;
	}

	protected override void Execute() {
		// Order: take from the target, drop the played card, then add the stolen one.
		target.Cards.Remove(cardToSteal);
		actionOrigin.Cards.Remove(card);
		actionOrigin.Cards.Add(cardToSteal);

		base.Execute();
	}

	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());
	}

	private IEnumerator StartAnimations() {
		GameViewController viewController = FindObjectOfType(typeof(GameViewController)) as GameViewController;
		viewController.cardPlayedStatusMessage(CardType.STEAL_CARD, actionOrigin, target);

		// Timeline: 0.5 s, sound, 1.8 s, door swap, 0.5 s, fade 0.2 s, so Execute runs about 3 s
		// after Run.
		transform.Find("door opened").gameObject.active = false;
		yield return new WaitForSeconds(0.5f);
		NGUITools.PlaySound(audioClip);

		yield return new WaitForSeconds(1.8f);
		transform.Find("door closed").gameObject.active = false;
		transform.Find("door opened").gameObject.active = true;

		yield return new WaitForSeconds(0.5f);

		// Needs a TweenScale on this object; Play(false) runs it in reverse to shrink the object
		// out.
		TweenScale fadeout = GetComponent<TweenScale>();
		fadeout.Play(false);

		yield return new WaitForSeconds(0.2f);
		Execute();
	}
}
