/*
 * Resolves a nuclear air raid card against a nation and some of its neighbours. Init fixes which
 * neighbours take indirect damage, either by rolling for each connection or from a list the caller
 * passes in. Run marks the action started and starts a coroutine that plays the sound, flash and
 * explosion. Only at the end of that coroutine does Execute remove troops, update loss and kill
 * statistics, strip ownership of emptied nations and mark owners left with no nations as lost.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class NuclearAction : PlayerAction {

	public AudioClip audioClip;
	public tk2dSlicedSprite flashSprite;
	public tk2dSpriteAnimator animator;

	private Nation target;
	private Card card;
	/// <summary>
	/// Neighbours of the target chosen to take indirect damage; fixed at Init and read by Execute.
	/// </summary>
	private List<Nation> indirectNationsHit;

	public List<Nation> IndirectNationsHit {
		get {
			return indirectNationsHit;
		}
	}

	public void Init(int actionId, Player actionOrigin, Nation target, Card card) {
		base.Init(actionId, actionOrigin, PlayerActionType.NUCLEAR_AIR_RAID_ACTION);

		this.target = target;
		this.card	= card;

		indirectNationsHit = new List<Nation>();

		foreach (Nation n in target.connections) {
			// The integer overload of Random.Range excludes its upper bound, so this is 0 or 1 and
			// each connection is hit with a one-in-two chance.
			int rand = Random.Range(0, 2);

			if (rand == 1) {
				indirectNationsHit.Add(n);
			}
		}
	}

	/// <summary>
	/// Uses the given hit list instead of rolling; the list reference is stored, not copied.
	/// </summary>
	public void Init(int actionId, Player actionOrigin, Nation target, Card card, List<Nation> indirectNationsHit) {
		base.Init(actionId, actionOrigin, PlayerActionType.NUCLEAR_AIR_RAID_ACTION);
		
		this.target = target;
		this.card	= card;
		this.indirectNationsHit = indirectNationsHit;
	}

	// Use this for initialization
	void Start () {
		// The flash stays hidden until the coroutine turns it on.
		flashSprite.gameObject.active = false;
	}

	protected override void Execute() {
		// The card leaves the hand only when the effect applies, after the animation.
		actionOrigin.Cards.Remove(card);

		// If the direct destruction value were 3, a nation with 5 troops keeps 2, while one with 3
		// or fewer is emptied, since zero also falls into the else branch.
		int newTroops = target.Troops - CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION;

		if (newTroops > 0) {
			target.Troops = newTroops;
			target.Owner.NumberOfTroopsLostInGame += CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION;
			ActionOrigin.NumberOfTroopsKilledInGame += CardFactory.NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION;
		}
		else {
			// The owner is captured before Owner is cleared so statistics and the lost check still
			// reach the former owner.
			Player player = target.Owner;
			
			player.NumberOfNationsLostInGame++;
			// Only the troops actually present count as lost and killed, not the full destruction
			// value.
			player.NumberOfTroopsLostInGame += target.Troops;
			ActionOrigin.NumberOfTroopsKilledInGame += target.Troops;

			target.Owner.NationsOwned.Remove(target);
			target.Owner	= null;
			target.Troops	= 0;

			if (player.NationsOwned.Count == 0) {
				player.SetPlayerLost(LostReason.LOST_REASON_KILLED, false);
			}
		}

		foreach (Nation indirectNation in indirectNationsHit) {
			newTroops = indirectNation.Troops - CardFactory.NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION;
			
			if (newTroops > 0) {
				indirectNation.Troops = newTroops;
				indirectNation.Owner.NumberOfTroopsLostInGame += CardFactory.NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION;

				// Indirect hits can land on the attacker's own nations; those losses are not
				// counted as kills.
				if (!indirectNation.Owner.Equals(ActionOrigin)) {
					ActionOrigin.NumberOfTroopsKilledInGame += CardFactory.NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION;
				}
			}
			else {
				Player player = indirectNation.Owner;
				
				// An unowned neighbour is left unchanged in this branch.
				if (player != null) {
					player.NumberOfNationsLostInGame++;
					player.NumberOfTroopsLostInGame += indirectNation.Troops;

					if (!player.Equals(ActionOrigin)) {
						ActionOrigin.NumberOfTroopsKilledInGame += indirectNation.Troops;
					}

					indirectNation.Owner.NationsOwned.Remove(indirectNation);
					indirectNation.Owner	= null;
					indirectNation.Troops	= 0;
					
					if (player.NationsOwned.Count == 0) {
						player.SetPlayerLost(LostReason.LOST_REASON_KILLED, false);
					}
				}
			}
		}

		base.Execute();
	}

	/// <summary>
	/// The state change is deferred, so FullyExecuted stays false for about 5 seconds (3.2 + 0.1 +
	/// 0.2 + 1.5) plus frame overshoot.
	/// </summary>
	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());
	}

	private IEnumerator StartAnimations() {
		// hack to play sond over the transitions between views
		NGUITools.PlaySound(audioClip);

		tk2dCamera camera2d = FindObjectOfType(typeof(tk2dCamera)) as tk2dCamera;
		// The flash is centred on the 2D camera, offset 2 units along z.
		flashSprite.transform.position = camera2d.transform.position + new Vector3(0f, 0f, 2f);

		yield return new WaitForSeconds(3.2f);

		flashSprite.gameObject.active = true;
		flashSprite.animation.Play();

		float delta = 0f;

		// Fades the flash in over 0.1 s; at delta 0.05 alpha is 0.5.
		while (delta < 0.1f) {
			flashSprite.color = new Color(1f, 1f, 1f, (delta / 0.1f));
			delta += Time.deltaTime;
			yield return null;
		}

		// Forces full opacity, since the loop can exit with alpha below 1.
		flashSprite.color = Color.white;
		delta = 0f;

		while (delta < 0.2f) {
			delta += Time.deltaTime;
			yield return null;
		}

		delta = 0f;
		// Places the explosion over the target's tank, 0.1 nearer the camera on z.
		animator.transform.position = target.TankPosition() + new Vector3(0, 0, -0.1f);
		animator.Play();

		// Fades the flash out over 1.5 s; at delta 0.75 alpha is 0.5.
		while (delta < 1.5f) {
			flashSprite.color = new Color(1f, 1f, 1f, (1f - (delta / 1.5f)));
			delta += Time.deltaTime;
			yield return null;
		}

		Execute();
	}
}
