/*
 * Plays the dice part of an attack. ShowOutcome restarts a coroutine that plays a sound, slides
 * the deck in and shows one sprite per rolled die. It optionally animates them for half a second,
 * then marks each compared pair's winner and sets the faces. After one second it slides the deck
 * back out. Both sprite arrays must hold at least 4 entries, since every loop runs to index 3.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

public class DiceDeckViewController : MonoBehaviour {
	
	public AudioClip diceRollAudioClip;
	public TweenPosition deckTweener;
	
	public static DiceDeckViewController Instance {
		get {
			// Searches the scene on every access and yields null when no such component exists.
			return FindObjectOfType(typeof(DiceDeckViewController)) as DiceDeckViewController;
		}
	}
	
	public UISprite[] attackDiceSprites;
	public UISprite[] defendDiceSprites;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void ShowOutcome(AttackAction action)
	{
		// Stopping by name ends a display still running from a previous attack, so two outcomes
		// never draw over each other.
		StopCoroutine("ShowDiceOutcome");
		StartCoroutine("ShowDiceOutcome", action);
	}
	
	IEnumerator ShowDiceOutcome(AttackAction action) 
	{
		NGUITools.PlaySound(this.diceRollAudioClip);
		this.deckTweener.Play(true);
		
		// Dice animate unless the setting has been stored as something other than 1.
		bool animatedDice = PlayerPrefs.GetInt(SettingsViewController.ANIMATED_DICE_OPTION, 1) == 1;
		for (int attackIdx = 0; attackIdx < 4; attackIdx++) 
		{
			UISprite diceSprite = this.attackDiceSprites[attackIdx];
			if (attackIdx < action.AttackingDice.Count)
			{
				NGUITools.SetActive(diceSprite.gameObject, true);
				if (animatedDice)
				{
					diceSprite.GetComponent<UISpriteAnimation>().Reset();
					diceSprite.GetComponent<UISpriteAnimation>().enabled = true;
				}
			}
			else
			{
				// Slots beyond the rolled dice are hidden, though the loop below still sets their
				// color.
				NGUITools.SetActive(diceSprite.gameObject, false);
			}
		}
		
		for (int defendIdx = 0; defendIdx < 4; defendIdx++) 
		{
			UISprite diceSprite = this.defendDiceSprites[defendIdx];
			if (defendIdx < action.DefendingDice.Count)
			{
				NGUITools.SetActive(diceSprite.gameObject, true);
				if (animatedDice)
				{
					diceSprite.GetComponent<UISpriteAnimation>().Reset();
					diceSprite.GetComponent<UISpriteAnimation>().enabled = true;
				}
			}
			else
			{
				NGUITools.SetActive(diceSprite.gameObject, false);
			}
		}
		
		if (animatedDice)
		{
			yield return new WaitForSeconds(0.5f);
		}
		
		// The first (attacker losses + defender losses) pairs are compared one to one, so both
		// dice lists need at least that many entries. A tie goes to the defender. For example,
		// attack [6,3] against defend [5,3] with 1 loss each: pair 0 lights the attacker, pair 1
		// the defender.
		int totalTroopsKilled = action.AttackingLosses + action.DefendingLosses;
		for (int i=0; i<4; i++)
		{
			UISprite attackDieSprite = attackDiceSprites[i];
			UISprite defendDieSprite = defendDiceSprites[i];
			
			if (i < totalTroopsKilled) 
			{
				if (action.AttackingDice[i] > action.DefendingDice[i])
				{
					attackDieSprite.color = new Color(1f, 1f, 1f, 1f);
					defendDieSprite.color = new Color(1f, 1f, 1f, 0.5f);
				}
				else
				{
					attackDieSprite.color = new Color(1f, 1f, 1f, 0.5f);
					defendDieSprite.color = new Color(1f, 1f, 1f, 1f);
				}
			}
			else 
			{
				attackDieSprite.color = new Color(1f, 1f, 1f, 0.5f);
				defendDieSprite.color = new Color(1f, 1f, 1f, 0.5f);
			}
			
			if (i < action.AttackingDice.Count)
			{
				// Face sprites are named from the die value, so a 4 shows "dice4_win@2x".
				attackDieSprite.spriteName = "dice" + action.AttackingDice[i] + "_win@2x";
			}
			if (i < action.DefendingDice.Count)
			{
				defendDieSprite.spriteName = "dice" + action.DefendingDice[i] + "_win@2x";
			}
		}
		
		yield return new WaitForSeconds(1f);
		// Playing backwards slides the deck out again.
		this.deckTweener.Play(false);
	}
}
