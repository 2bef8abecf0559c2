/*
 * Resolves one attack between two nations. The dice are rolled in Init, or supplied by the caller,
 * before Run starts. Run optionally shows the dice and plays explosions, and when an explosion
 * finishes, ExecuteWithoutCompleting applies troop changes, ownership and statistics. The final
 * Execute is delayed by 1.25 seconds while conquered-continent glows are shown. Attacking an
 * unowned nation rolls no dice and takes a separate path that moves one troop in directly.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AttackAction : PlayerAction {
	private Nation attackingNation;
	private Nation defendingNation;
	/// <summary>
	/// Read from Game only by the rolling Init overload. The overload with a supplied outcome
	/// leaves it at 0, which is harmless because CalculateOutcome is never called on that path.
	/// </summary>
	private int maxDefendingDice;
	
	private int defendingLosses;
	private int attackingLosses;
	
	private List<int> attackingDice;
	private List<int> defendingDice;
	
	private bool conqueredNation;
	
	public tk2dSpriteAnimator defendingNationExplosion;
	public tk2dSpriteAnimator attackingNationExplosion;
	public AudioClip[] audioClips;
	Game game;
	
	private bool conqueredContinent;
	private List<GameObject> glows = new List<GameObject>();
	
	public bool ConqueredNation
	{
		get { return conqueredNation; }
	}
		
	public Nation AttackingNation {
		get { return attackingNation; }
	}
	
	public Nation DefendingNation {
		get { return defendingNation; }
	}
	
	public List<int> AttackingDice
	{
		get { return attackingDice; }
	}

	public List<int> DefendingDice
	{
		get { return defendingDice; }
	}

	public int AttackingLosses
	{
		get { return attackingLosses; }
	}

	public int DefendingLosses
	{
		get { return defendingLosses; }
	}
		
	public void Init(int actionId, Player actionOrigin, Nation attackingNation, Nation defendingNation)	
	{
		Init(actionId, actionOrigin, PlayerActionType.ATTACK_ACTION);
		
		this.attackingNation = attackingNation;
		this.defendingNation = defendingNation;
		
		game = FindObjectOfType(typeof(Game)) as Game;
		maxDefendingDice = game.MaxDefendingDice;
		
		CalculateOutcome();
	}
	
	public void Init(int actionId, Player actionOrigin, Nation attackingNation, Nation defendingNation, int attackingLosses, int defendingLosses, List<int> attackingDices, List<int> defendingDices)
	{
		Init(actionId, actionOrigin, PlayerActionType.ATTACK_ACTION);
		
		this.attackingNation = attackingNation;
		this.defendingNation = defendingNation;
		this.attackingLosses = attackingLosses;
		this.defendingLosses = defendingLosses;
		this.attackingDice = attackingDices;
		this.defendingDice = defendingDices;
		game = FindObjectOfType(typeof(Game)) as Game;
	}
	
	/// <summary>
	/// Comparer for a descending sort, so that index 0 holds the highest die on both sides and the
	/// highest dice are compared against each other.
	/// </summary>
	static int CompareDice(int x, int y) 
	{
	    if (x == y) 
			return 0;
		if (x < y) 
			return 1;
		else 
			return -1;
	}
	
	private void CalculateOutcome() {

		if (defendingNation.Owner != null)
		{
			attackingDice = new List<int>(4);
			defendingDice = new List<int>(4);
			
			int attackingTroops = 0;
			
			// One die per troop, at most 3, and at least one troop always stays behind. For
			// example, with 3 troops the condition 3 > 1 passes, 3 > 2 passes and 3 > 3 fails,
			// giving 2 dice.
			for (int i = 0; i < 3 && attackingNation.Troops > (attackingTroops + 1); i ++)
			{
				attackingDice.Add(GetDiceValue(attackingNation.Owner));
				attackingTroops++;
			}
			
			//Morale Boost from Card
			if (actionOrigin.MoraleBoost > 0) {
				int diceLucky = GetDiceValue(attackingNation.Owner);
				attackingDice.Add(diceLucky);
				attackingTroops++;
			}
			
			int defendingTroops = 0;
			
			// The defender gets one die per troop, up to game.MaxDefendingDice.
			for (int i = 0; i < maxDefendingDice && defendingNation.Troops > i; i ++)
			{
				defendingDice.Add(GetDiceValue(defendingNation.Owner));
				defendingTroops++;
			}
			
			//Militia Support from Card
			if (defendingNation.Owner.MilitiaSupport > 0) {
				int dicelucky = GetDiceValue(defendingNation.Owner);
				defendingDice.Add(dicelucky);
				defendingTroops++;
			}
			
			attackingDice.Sort(CompareDice);
			defendingDice.Sort(CompareDice);

			// The number of comparisons is capped by the dice and troops on each side, so bonus
			// dice from morale or militia only improve which values get compared. For example,
			// with 3 attacking troops (2 dice plus 1 morale die) against a defender holding 1
			// troop, the count is min(min(3,2), min(2,1)) = 1.
			for (int i = 0; i < Mathf.Min(Mathf.Min(attackingTroops, attackingNation.Troops-1), Mathf.Min(defendingTroops, defendingNation.Troops)); i ++)
			{
				if (attackingDice[i] > defendingDice[i])
				{
					defendingLosses ++;
					
				}
				else
				{
					// Ties go to the defender.
					attackingLosses ++;
				}
			}
		}
		else
		{
			// Unowned targets roll nothing, so attackingDice stays null and StartAnimations takes
			// its direct-execution branch.
			defendingLosses = 0;
			attackingLosses = 0;
		}
	}
	
	private int GetDiceValue(Player player)
	{
		// A value from 1 to 6 is produced from the random generator. In offline games at
		// difficulty below 2, a player without a CPUPlayerController gets +1 (capped at 6) when a
		// roll from 0 to 99 is 45 or less, which happens for 46 of the 100 values.
		int diceResult = Mathf.Abs(Arc4RandomNumberGenerator.CryptographicallyRandomNumber()) % 6 + 1;
		GameViewController gameViewController = FindObjectOfType(typeof(GameViewController)) as GameViewController;
		
		if (gameViewController.OnlineGame == false)
		{
			if (game.difficulty < 2) {
				if (player.GetComponent<CPUPlayerController>() == null) 
				{
					int chance = 45;
					int randomPool =  Mathf.Abs(Arc4RandomNumberGenerator.CryptographicallyRandomNumber()) % 100;
					if (randomPool <= chance) {
						diceResult = Mathf.Min(diceResult + 1, 6);
						Debug.Log ("Lucky!");
					}
				}
			}
		}
		return diceResult;
	}
	

	public override void Run() {
		base.Run();
		
		StartCoroutine(StartAnimations());
	}
	
	private IEnumerator StartAnimations() 
	{
		if (attackingDice != null)
		{
			// Both PlayerPrefs options default to 1, which means on, when they have never been
			// set.
			if (PlayerPrefs.GetInt(SettingsViewController.DICE_DECK_OPTION, 1) == 1)
			{
				DiceDeckViewController.Instance.ShowOutcome(this);
				bool animatedDice = PlayerPrefs.GetInt(SettingsViewController.ANIMATED_DICE_OPTION, 1) == 1;
				if (animatedDice)
					{
					yield return new WaitForSeconds(0.5f);
					}
			}

			bool callbackset = false;
			
			if (attackingLosses > 0) 
			{
				attackingNationExplosion.transform.position = attackingNation.TankPosition() + new Vector3(0, 0, -0.1f);
				// Only one explosion gets the completion callback, so ExecuteAndDestroyGlows
				// starts once even when both sides lose troops.
				attackingNationExplosion.AnimationCompleted = AnimationCompleteDelegate;
					callbackset = true;
				attackingNationExplosion.Play("Explosion1");
			}
			else
				attackingNationExplosion.gameObject.active = false;

			if (defendingLosses > 0) 
				{
					defendingNationExplosion.transform.position = defendingNation.TankPosition() + new Vector3(0, 0, -0.1f);
					
					if (!callbackset)
					{
						defendingNationExplosion.AnimationCompleted = AnimationCompleteDelegate;
						callbackset = true;
					}
					
					defendingNationExplosion.Play("Explosion1");
				}
			else
				defendingNationExplosion.gameObject.active = false;

			if (attackingLosses > 0 || defendingLosses >0) 
			{
				NGUITools.PlaySound(audioClips[Random.Range(0, audioClips.Length)]);
			}
			
			yield return null;
		}
		else
		{
			// Unowned-target path: with no explosions there is no callback, so the state is
			// applied right here.
			ExecuteWithoutCompleting();
			
			if (glows.Count > 0)
			{
				yield return new WaitForSeconds(1.25f);
				TurnContinentGlowOff();
			}
			
			Execute();
		}
	}
	
	private void AnimationCompleteDelegate(tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip)
	{
		StartCoroutine(ExecuteAndDestroyGlows());				  
	}
	
	private IEnumerator ExecuteAndDestroyGlows()
	{
		ExecuteWithoutCompleting();
		
		if (glows.Count > 0)
		{
			yield return new WaitForSeconds(1.25f);
			TurnContinentGlowOff();
		}
		
		Execute();
	}
	
	private void ExecuteWithoutCompleting() 
	{
		//set info for winning & losing player
		attackingNation.Owner.NumberOfTroopsKilledInGame += defendingLosses;
		attackingNation.Owner.NumberOfTroopsLostInGame += attackingLosses;
		if (defendingNation.Owner != null)
		{
			defendingNation.Owner.NumberOfTroopsKilledInGame += attackingLosses;
			defendingNation.Owner.NumberOfTroopsLostInGame += defendingLosses;
		}

		// Conquering an empty nation moves one troop from the attacker into it. Continent conquest
		// is detected by comparing the number of continents the player owns before and after the
		// ownership change.
		if (defendingNation.Owner == null) 
		{
			actionOrigin.NumberOfConqueredNationsInGame++;
			actionOrigin.NumberOfConqueredNationsInTurn++;
			attackingNation.Troops--;
			defendingNation.Troops = 1;
			
			int contCountOld = game.map.GetContinentsOwnedByPlayer(actionOrigin).Count;
			defendingNation.Owner = actionOrigin;
			actionOrigin.NationsOwned.Add(defendingNation);
			
			this.conqueredContinent = game.map.GetContinentsOwnedByPlayer(actionOrigin).Count > contCountOld;
			conqueredNation = true;
			if (conqueredContinent) 
			{
				SetContinentGlow(defendingNation.continent);
			}
			
		} else {
			Player defendingPlayer = defendingNation.Owner;
			int attTroops = attackingNation.Troops;
			int defTroops = defendingNation.Troops;
			
			// When the defender is wiped out, one attacking troop moves in. For example, with 4
			// attackers against 1 defender, an attacker loss of 0 and a defender loss of 1, the
			// attacker is left with 3 and the captured nation holds 1.
			if (attTroops > attackingLosses && defTroops >= defendingLosses) {
				
				if (defTroops - defendingLosses == 0) {
					actionOrigin.NumberOfConqueredNationsInGame++;
					actionOrigin.NumberOfConqueredNationsInTurn++;
					defendingNation.Owner.NumberOfNationsLostInGame++;

					attackingNation.Troops = attTroops - attackingLosses - 1;
					defendingNation.Troops = 1;
					
					int contCountOld = game.map.GetContinentsOwnedByPlayer(actionOrigin).Count;
					
					defendingNation.Owner = actionOrigin;
					actionOrigin.NationsOwned.Add (defendingNation);
					
					defendingPlayer.NationsOwned.Remove(defendingNation);
					// The captured nation is also removed from the old owner's
					// NationsUnavailableForAttack, which is the list filled by
					// KillTheGeneralAction.
					defendingPlayer.NationsUnavailableForAttack.Remove(defendingNation);
					
					conqueredContinent = game.map.GetContinentsOwnedByPlayer(actionOrigin).Count > contCountOld;
					conqueredNation = true;
					
					if (conqueredContinent) 
					{
						SetContinentGlow(defendingNation.continent);
					}
					
					if (defendingPlayer.NationsOwned.Count == 0) {
						defendingPlayer.SetPlayerLost(LostReason.LOST_REASON_KILLED, false);
					}
					
				} else {
					attackingNation.Troops = attTroops - attackingLosses;
					defendingNation.Troops = defTroops - defendingLosses;
				}
			}
		}
	}
		
	protected override void Execute() {
		base.Execute();
	}
	
	private void SetContinentGlow(Continent continent) 
	{
		// Any earlier glows are destroyed first, so the list only ever holds the nations of a
		// single continent.
		TurnContinentGlowOff();
		
		foreach (Nation nation in continent.nations)
		{
			glows.Add(Glow.CreateGlowFor(nation, true));
		}
	}
	
	private void TurnContinentGlowOff() 
	{
		foreach (GameObject g in glows) 
		{
			Destroy(g);
		}
		glows.Clear();
	}
}
