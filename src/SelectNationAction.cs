/*
 * Gives an unowned nation to the origin player with the game's initial troop count, applying at
 * once in Run.
 */
using UnityEngine;

public class SelectNationAction : PlayerAction {

	private Nation location;

	public void Init(int actionId, Player actionOrigin, Nation location) {
		base.Init(actionId, actionOrigin, PlayerActionType.SELECT_NATION_ACTION);

		this.location = location;
	}

	protected override void Execute() {
		location.Owner = actionOrigin;
		location.Troops = actionOrigin.game.InitialTroopCountPerNation;
		// Owner and NationsOwned are both updated here so the two stay consistent.
		actionOrigin.NationsOwned.Add(location);

		base.Execute();
	}

	public override void Run() {
		base.Run();
		Execute();
	}
}
