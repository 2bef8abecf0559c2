/*
 * Plays an air-raid card: the plane tween runs, a fixed delay passes, an explosion plays over the
 * target nation, and only after the explosion finishes does Execute apply the losses and consume
 * the card.
 */
using UnityEngine;
using System.Collections;

public class AirRaidAction : PlayerAction {
	public tk2dSpriteAnimator animator;
	public AudioClip audioClip;
	public tk2dSprite plane;
	
	private Card card;
	private Nation target;
	
	public void Init(int actionId, Player actionOrigin, Nation target, Card card) {
		// The card's type decides the action type: any type other than SMALL_AIR_RAID is recorded
		// as a medium raid.
		Init(actionId, actionOrigin, card.CardType == CardType.SMALL_AIR_RAID ? PlayerActionType.SMALL_AIR_RAID_ACTION : PlayerActionType.MEDIUM_AIR_RAID_ACTION);
		this.card = card;
		this.target = target;
	}
	
	protected override void Execute() {
		actionOrigin.Cards.Remove(card);
		
		int troopsDestroyed = card.CardType == CardType.SMALL_AIR_RAID ? CardFactory.SMALL_AIR_RAID_DESTRUCTION : CardFactory.MEDIUM_AIR_RAID_DESTRUCTION;
		int newTroopCount = target.Troops - troopsDestroyed;
		// When the raid would leave zero troops or fewer, the nation becomes unowned with zero
		// troops. Statistics then count the troops actually present, not the destruction amount.
		// For example, with 3 troops and a destruction of 5, newTroopCount is -2, so 3 losses are
		// recorded.
		if (newTroopCount > 0) {
			target.Troops = newTroopCount;
			target.Owner.NumberOfTroopsLostInGame += troopsDestroyed;
			ActionOrigin.NumberOfTroopsKilledInGame += troopsDestroyed;
		} else {
			Player opponent = target.Owner;
			opponent.NumberOfNationsLostInGame++;
			opponent.NumberOfTroopsLostInGame += target.Troops;
			ActionOrigin.NumberOfTroopsKilledInGame += target.Troops;
			opponent.NationsOwned.Remove(target);
			target.Owner = null;
			target.Troops = 0;
			
			// Losing the last nation this way eliminates the opponent.
			if (opponent.NationsOwned.Count == 0) {
				opponent.SetPlayerLost (LostReason.LOST_REASON_KILLED, false);
			}
		}
		
		base.Execute();
	}
	
	public override void Run() {
		base.Run();
		
		StartCoroutine(StartAnimations());
	}
	
	private IEnumerator StartAnimations() {
		NGUITools.PlaySound(audioClip);
		TweenPosition tweenPos = plane.GetComponent<TweenPosition>();
		tweenPos.Play(true);

		if (card.CardType == CardType.SMALL_AIR_RAID) {
			yield return new WaitForSeconds(1.2f);
		} else {
			yield return new WaitForSeconds(1.5f);
		}
		
		animator.transform.position = target.TankPosition() + new Vector3(0, 0, -0.1f);
		animator.Play();

		// Execute waits until the explosion animation stops playing, so the game state never
		// changes before the effect is shown.
		while(animator.Playing) {
			yield return null;
		}

		Execute();
	}
}
