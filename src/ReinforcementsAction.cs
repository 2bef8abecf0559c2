/*
 * Plays a reinforcements card on a nation. Init derives the action type from the card size and
 * hides the tween sprites. Run starts a coroutine that moves the sprites over the target, starts
 * their tweens and plays a sound. After 0.7 s Execute removes the card and adds a troop count
 * chosen by card size.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class ReinforcementsAction : PlayerAction {

	public AudioClip audioClip;
	public HOTweenComponent[] tweenComponents;

	private Card card;
	private Nation target;

	public void Init(int actionId, Player actionOrigin, Nation target, Card card) {
		// Small is the default, so any card type other than medium or big maps to the small action
		// type.
		PlayerActionType type = PlayerActionType.SMALL_REINFORCEMENTS_ACTION;

		if (card.CardType == CardType.MEDIUM_REINFORCEMENTS) {
			type = PlayerActionType.MEDIUM_REINFORCEMENTS_ACTION;
		}
		else if (card.CardType == CardType.BIG_REINFORCEMENTS) {
			type = PlayerActionType.BIG_REINFORCEMENTS_ACTION;
		}

		base.Init(actionId, actionOrigin, type);

		this.card	= card;
		this.target = target;

		// Sprites stay hidden until the animation shows them.
		foreach (HOTweenComponent component in tweenComponents) {
			NGUITools.SetActive(component.gameObject, false);
		}
	}

	protected override void Execute() {
		actionOrigin.Cards.Remove(card);

		// A card type matching no case adds 0 troops, but the card is still removed.
		int reinforcementCount = 0;

		switch (card.CardType) {
			case CardType.SMALL_REINFORCEMENTS:
				reinforcementCount = CardFactory.SMALL_REINFORCEMENTS_COUNT;
				break;
			
			case CardType.MEDIUM_REINFORCEMENTS:
				reinforcementCount = CardFactory.MEDIUM_REINFORCEMENTS_COUNT;
				break;

			case CardType.BIG_REINFORCEMENTS:
				reinforcementCount = CardFactory.BIG_REINFORCEMENTS_COUNT;
				break;
		}

		target.Troops += reinforcementCount;

		base.Execute();
	}

	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());
	}

	private void DeleteSprite(int spriteIdx) {
		NGUITools.SetActive(tweenComponents[spriteIdx].gameObject, false);
	}

	private IEnumerator StartAnimations() {

		foreach (HOTweenComponent component in tweenComponents) {
			// All sprites are stacked over the target's tank, 0.01 nearer the camera on z.
			component.transform.position = target.TankPosition() + new Vector3(0, 0, -0.01f);
			
			NGUITools.SetActive(component.gameObject, true);
			
			// Only tweeners whose id is "0" are started.
			foreach (Tweener tween in component.generatedTweeners) {
				if (tween.id.Equals("0")) {
					tween.Play();
				}
			}
		}

		NGUITools.PlaySound(audioClip);

		// Execute follows a fixed delay, not the end of the tweens.
		yield return new WaitForSeconds(0.7f);
		Execute();
	}
}
