/*
 * Plays a militia-support card. Every nation the player owns glows for about 1.25 seconds while
 * the scale tween fades out, and then the glows are destroyed. Execute sets MilitiaSupport to 1,
 * which AttackAction reads to give this player's defending nations one extra die.
 */
using UnityEngine;
using System.Collections;

public class MilitiaSupportAction : PlayerAction {
	public AudioClip audioClip;
	private Card card;
	
	public void Init(int actionId, Player actionOrigin, Card card)	
	{
		Init(actionId, actionOrigin, PlayerActionType.MILITIA_SUPPORT_ACTION);
		this.card = card;
	}
	
	/// <summary>
	/// Unlike most actions here, base.Execute runs before the card is removed and the flag is set.
	/// </summary>
	protected override void Execute() {
		base.Execute();
		
		actionOrigin.Cards.Remove(card);
		actionOrigin.MilitiaSupport = 1;
	}

	public override void Run() {
		base.Run();
		
		StartCoroutine(StartAnimations());
	}
	
	private IEnumerator StartAnimations() 
	{
		// The array is sized from NationsOwned when the coroutine starts, so the list must not
		// grow while it is being enumerated.
		GameObject[] glows = new GameObject[actionOrigin.NationsOwned.Count];
		int i = 0;
		
		foreach(Nation nation in actionOrigin.NationsOwned)
		{
			glows[i] = Glow.CreateGlowFor(nation, true);
			i++;
		}
		
		NGUITools.PlaySound(audioClip);
		
		yield return new WaitForSeconds(1.05f);
		TweenScale fadeout = GetComponent<TweenScale>();
		fadeout.Play(false);
		
		yield return new WaitForSeconds(0.2f);
		
		foreach (GameObject glow in glows) 
		{
			Destroy(glow);
		}
		
		Execute();
	}
}
