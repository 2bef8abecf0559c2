/*
 * Ends the current player's turn as soon as it is run, with no animation. Execute resets the
 * player's per-turn counters and morale boost, adds any card earned, and clears the
 * attack-protection lists filled by forced-alliance and kill-the-general cards during attack
 * rounds. When the game uses command centers, a player who no longer holds their own command
 * center at the end of an attack-round turn loses. This check and all the other updates happen
 * before game.EndTurn is called.
 */
using UnityEngine;

public class EndTurnAction : PlayerAction {
	private Game game;
	private Card card;
	
	public void Init(int actionId, Player actionOrigin, Game game, Card card) 
	{
		Init(actionId, actionOrigin, PlayerActionType.END_TURN_ACTION);
		this.game = game;
		this.card = card;
	}

	public override void Run() {
		base.Run();
		
		Execute();
	}
		
	protected override void Execute() {
		actionOrigin.NumberOfConqueredNationsInTurn = 0;
		
		if (card != null) 
		{
			// A null card means no card is earned this turn.
			actionOrigin.Cards.Add(card);
		}
		
		if (game.WithCommandCenter) 
		{
			if (game.RoundType == RoundType.ATTACK_ROUND || game.RoundType == RoundType.FIRST_ATTACK_ROUND) 
			{
				if (actionOrigin.CommandCenterLocation.Owner != actionOrigin) 
				{
					actionOrigin.SetPlayerLost(LostReason.LOST_REASON_COMMAND_CENTER, false);
				}
			}
		}
		
		actionOrigin.MoraleBoost = 0;
		
		//Unavailable Targets are only valid for one turn
		if (game.RoundType == RoundType.ATTACK_ROUND || game.RoundType == RoundType.FIRST_ATTACK_ROUND) 
		{
			actionOrigin.NationsUnavailableForAttack.Clear();
			actionOrigin.PlayersUnavailableForAttack.Clear();
		}

		game.EndTurn();
		
		base.Execute();
	}
}
