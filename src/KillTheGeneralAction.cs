/*
 * Plays a kill-the-general card against one nation. Only the HOTween tweeners whose id is "0" are
 * played, over the target's tank position, and Execute runs after a fixed 1.2-second wait. Execute
 * adds the nation to its owner's NationsUnavailableForAttack. That list is cleared when the owner
 * ends an attack-round turn, and AttackAction removes the nation from it when the nation is
 * captured.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class KillTheGeneralAction : PlayerAction {
	public AudioClip audioClip;
	public HOTweenComponent tweenComponent;
	
	private Card card;
	private Nation target;
	
	public Nation Target {
		get { return target; }
	}
	
	public void Init(int actionId, Player actionOrigin, Nation target, Card card)	{
		Init(actionId, actionOrigin, PlayerActionType.KILL_THE_GENERAL_ACTION);
		this.card = card;
		this.target = target;
	}
	
	protected override void Execute() 
	{
		actionOrigin.Cards.Remove(card);
		target.Owner.NationsUnavailableForAttack.Add(target);
		base.Execute();
	}
	
	public override void Run() {
		base.Run();
		StartCoroutine(StartAnimations());		
	}

	private IEnumerator StartAnimations() {
		tweenComponent.transform.position = target.TankPosition() + new Vector3 (0,0,-0.1f);
		
		List<Holoville.HOTween.Tweener> tweeners = tweenComponent.generatedTweeners; 
		foreach ( Holoville.HOTween.Tweener tweener in tweeners )
			if ( tweener.id.Equals( "0" ) ) {
				tweener.Play();
			}
				
		NGUITools.PlaySound(audioClip);
		
		//Needed to wait for the Tween
		yield return new WaitForSeconds(1.2f);
		Execute();
	}
}
