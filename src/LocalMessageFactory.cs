/*
 * Looks up localized message templates by key and, where a template has placeholders, fills them
 * with String.Format from a player name and, in one case, a nation name.
 */
using System;

public class LocalMessageFactory {
	public static string CreateLostCommandCenterMessage() {
		return Localization.Localize("LostCommandCenterMessage");
	}
	
	public static string CreateKilledTheGeneralMessage(Nation targetNation, Player byPlayer) {
		// The nation name fills placeholder {0} and the player name fills {1}.
		return String.Format(Localization.Localize("KillTheGeneralMessage"), targetNation.name, byPlayer.playerName);
	}
	
	public static string CreateForcedAllianceMessage(Player byPlayer) {
		return String.Format(Localization.Localize("ForcedAllianceMessage"), byPlayer.playerName);
	}
	
	public static string CreateCardStolenByMessage(Player byPlayer) {
		return String.Format(Localization.Localize("CardStolenMessage"), byPlayer.playerName);
	}
	
	public static string CreateSabotagedByMessage(Player byPlayer) {
		return String.Format(Localization.Localize("SabotagedMessage"), byPlayer.playerName);
	}
}
