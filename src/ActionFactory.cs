/*
 * Builds every kind of player action and hands each one a sequential id. Select-nation, end-turn
 * and set-player-phase actions are created on a new empty GameObject with the component added to
 * it. All other actions are made by instantiating an inspector-assigned prefab and fetching the
 * component from it. Every Create method has the same shape: create the object, call the action's
 * Init with the current lastActionId, increment the counter, and return the action. Callers then
 * drive the returned action through its own Run method.
 */
using UnityEngine;

public class ActionFactory : MonoBehaviour {	
	public Object setCommandCenterActionPrefab;
	public Object placeTroopActionPrefab;
	public Object attackActionPrefab;
	public Object moveTroopActionPrefab;
	public Object smallAirRaidActionPrefab;
	public Object mediumAirRaidActionPrefab;
	public Object nuclearActionPrefab;
	public Object killTheGeneralActionPrefab;
	public Object smallReinforcementsActionPrefab;
	public Object mediumReinforcementsActionPrefab;
	public Object bigReinforcementsActionPrefab;
	public Object sabotageActionPrefab;
	public Object forcedAllianceActionPrefab;
	public Object stealCardActionPrefab;
	public Object militiaSupportActionPrefab;
	public Object moraleActionPrefab;
	
	/// <summary>
	/// Counter shared by every Create method. Init receives the value before it is incremented, so
	/// the first action gets id 0, the next gets 1, and so on for each factory instance. Because
	/// the field is public, it can also be changed from outside, including in the inspector.
	/// </summary>
	public int lastActionId = 0;
	
	/// <summary>
	/// The scene is searched on every access and nothing is cached. The getter returns null when no
	/// ActionFactory exists, so code that reads Instance repeatedly pays for the search each time.
	/// </summary>
	public static ActionFactory Instance {
		get {
			return FindObjectOfType(typeof(ActionFactory)) as ActionFactory;
		}
	}
	
	/// <summary>
	/// No prefab is involved, so this action and the end-turn and set-player-phase actions carry no
	/// inspector-assigned sounds, animators or tweens.
	/// </summary>
	public SelectNationAction CreateSelectNationAction(Player actionOrigin, Nation location) {
		GameObject go = new GameObject("Select Nation Action");
		
		SelectNationAction a = go.AddComponent<SelectNationAction>();
		a.Init(lastActionId, actionOrigin, location);
		lastActionId++;
		return a;
	}
	
	public SetCommandCenterAction CreateSetCommandCenterAction(Player actionOrigin, Nation location) {
		// Prefab path: the assigned field must hold a GameObject prefab that carries the matching
		// component. The as-cast returns null for any other object, and the GetComponent call on
		// the next line would then throw.
		GameObject go = Instantiate(setCommandCenterActionPrefab) as GameObject;
		
		SetCommandCenterAction a = go.GetComponent<SetCommandCenterAction>();
		a.Init(lastActionId, actionOrigin, location);
		lastActionId++;
		return a;
	}
	
	public EndTurnAction CreateEndTurnAction(Player actionOrigin, Game game, Card card) {
		GameObject go = new GameObject("End Turn Action");
		
		EndTurnAction a = go.AddComponent<EndTurnAction>();
		a.Init(lastActionId, actionOrigin, game, card);
		lastActionId++;
		return a;
	}
	
	public PlaceTroopAction CreatePlaceTroopAction(Player actionOrigin, Nation location, int troopCount) {
		GameObject go = Instantiate(placeTroopActionPrefab) as GameObject;

		PlaceTroopAction a = go.GetComponent<PlaceTroopAction>();
		a.Init(lastActionId, actionOrigin, location, troopCount);
		lastActionId++;
		return a;
	}
	
	public SetPlayerPhaseAction CreateSetPlayerPhaseAction(Player actionOrigin, PlayerPhase phase) {
		GameObject go = new GameObject("Set Player Phase");

		SetPlayerPhaseAction a = go.AddComponent<SetPlayerPhaseAction>();
		a.Init(lastActionId, actionOrigin, phase);
		lastActionId++;
		return a;
	}
	
	public AttackAction CreateAttackAction(Player actionOrigin, Nation attackFrom, Nation attackTo) {
		GameObject go = Instantiate(attackActionPrefab) as GameObject;

		AttackAction a = go.GetComponent<AttackAction>();
		a.Init(lastActionId, actionOrigin, attackFrom, attackTo);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// Uses the same prefab as CreateAttackAction but calls the Init overload that stores the given
	/// losses and dice. No dice are rolled, so the outcome is exactly what the caller supplies.
	/// </summary>
	public AttackAction CreateAttackActionWithOutcome(Player actionOrigin, Nation attackFrom, Nation attackTo, int attackingLosses, int defendingLosses, System.Collections.Generic.List<int> attackingDices, System.Collections.Generic.List<int> defendingDices) {
		GameObject go = Instantiate(attackActionPrefab) as GameObject;

		AttackAction a = go.GetComponent<AttackAction>();
		a.Init(lastActionId, actionOrigin, attackFrom, attackTo, attackingLosses, defendingLosses, attackingDices, defendingDices);
		lastActionId++;
		return a;
	}
	
	public MoveTroopAction CreateMoveTroopAction(Player actionOrigin, Nation fromNation, Nation toNation, int troops) {
		GameObject go = Instantiate(moveTroopActionPrefab) as GameObject;
		
		MoveTroopAction a = go.GetComponent<MoveTroopAction>();
		a.Init(lastActionId, actionOrigin, fromNation, toNation, troops);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// Small and medium raids share the AirRaidAction component and differ only in the prefab.
	/// AirRaidAction.Init takes both the action type and the destruction amount from the card's
	/// type, not from which method was called.
	/// </summary>
	public AirRaidAction CreateSmallAirRaidAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(smallAirRaidActionPrefab) as GameObject;

		AirRaidAction a = go.GetComponent<AirRaidAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public AirRaidAction CreateMediumAirRaidAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(mediumAirRaidActionPrefab) as GameObject;

		AirRaidAction a = go.GetComponent<AirRaidAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public NuclearAction CreateNuclearAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(nuclearActionPrefab) as GameObject;

		NuclearAction a = go.GetComponent<NuclearAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// Same as CreateNuclearAction, except that the list of nations hit indirectly is also passed
	/// to NuclearAction.Init alongside the direct target.
	/// </summary>
	public NuclearAction CreateNuclearActionWithIndirectHit(Player actionOrigin, Nation target, Card card, System.Collections.Generic.List<Nation> indirectNationsHit) {
		GameObject go = Instantiate(nuclearActionPrefab) as GameObject;

		NuclearAction a = go.GetComponent<NuclearAction>();
		a.Init(lastActionId, actionOrigin, target, card, indirectNationsHit);
		lastActionId++;
		return a;
	}
	
	public KillTheGeneralAction CreateKillTheGeneralAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(killTheGeneralActionPrefab) as GameObject;

		KillTheGeneralAction a = go.GetComponent<KillTheGeneralAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// The small, medium and big reinforcement methods all produce a ReinforcementsAction and
	/// differ only in which prefab they instantiate.
	/// </summary>
	public ReinforcementsAction CreateSmallReinforcementAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(smallReinforcementsActionPrefab) as GameObject;

		ReinforcementsAction a = go.GetComponent<ReinforcementsAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public ReinforcementsAction CreateMediumReinforcementAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(mediumReinforcementsActionPrefab) as GameObject;

		ReinforcementsAction a = go.GetComponent<ReinforcementsAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public ReinforcementsAction CreateBigReinforcementAction(Player actionOrigin, Nation target, Card card) {
		GameObject go = Instantiate(bigReinforcementsActionPrefab) as GameObject;

		ReinforcementsAction a = go.GetComponent<ReinforcementsAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public MoraleAction CreateMoraleAction(Player actionOrigin, Card card) {
		GameObject go = Instantiate(moraleActionPrefab) as GameObject;

		MoraleAction a = go.GetComponent<MoraleAction>();
		a.Init(lastActionId, actionOrigin, card);
		lastActionId++;
		return a;
	}
	
	public MilitiaSupportAction CreateMilitiaAction(Player actionOrigin, Card card) {
		GameObject go = Instantiate(militiaSupportActionPrefab) as GameObject;

		MilitiaSupportAction a = go.GetComponent<MilitiaSupportAction>();
		a.Init(lastActionId, actionOrigin, card);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// Sabotage, forced alliance and card stealing take a Player as their target rather than a
	/// Nation.
	/// </summary>
	public SabotageAction CreateSabotageAction(Player actionOrigin, Player target, Card card) {
		GameObject go = Instantiate(sabotageActionPrefab) as GameObject;
		
		SabotageAction a = go.GetComponent<SabotageAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	public ForceAllianceAction CreateForceAllianceAction(Player actionOrigin, Player target, Card card) {
		GameObject go = Instantiate(forcedAllianceActionPrefab) as GameObject;
		
		ForceAllianceAction a = go.GetComponent<ForceAllianceAction>();
		a.Init(lastActionId, actionOrigin, target, card);
		lastActionId++;
		return a;
	}
	
	/// <summary>
	/// Two cards are passed: the card being played and the card to be taken from the target player.
	/// </summary>
	public StealCardAction CreateStealCardAction(Player actionOrigin, Player target, Card card, Card cardToSteal) {
		GameObject go = Instantiate(stealCardActionPrefab) as GameObject;
		
		StealCardAction a = go.GetComponent<StealCardAction>();
		a.Init(lastActionId, actionOrigin, target, card, cardToSteal);
		lastActionId++;
		return a;
	}
}
