/*
 * Handles the nation-picking phase. Tapping an unowned nation queues a select-nation action for
 * the local player, and in online games it first sends a message naming that nation. Tapping an
 * owned nation plays an error sound. The UI setup shows a disabled Done button and hides the
 * others.
 */
using UnityEngine;

public class SelectNationTool : LocalPlayerTool
{
	public AudioClip errorAudioClip;

	public SelectNationTool()
	{

	}

	public override void OnTap(Nation nation)
	{
		if (nation == null) return;

		if (nation.Owner == null)
		{
			SelectNationAction action = ActionFactory.Instance.CreateSelectNationAction(this.localPlayer, nation);
			if(this.gameViewController.OnlineGame)
			{
				// The message is sent before the action is queued, and it carries the same
				// ActionId as the queued action.
				PlayerActionMessage actionMessage = new PlayerActionMessage(OnlineMessage.SELECT_NATION_MESSAGE, this.localPlayer, action.ActionId);
				actionMessage.ActionData.Add("NationId", nation.nationId);
				actionMessage.Send();
			}
			this.localPlayer.AddActionToQueue(action);
		}
		else
		{
			NGUITools.PlaySound(errorAudioClip);
		}
	}

	public override void UpdateUserInterface()
	{
		NGUITools.SetActive(this.gameViewController.cancelCardButton.gameObject, false);
		this.gameViewController.cancelCardButton.isEnabled = false;
		this.gameViewController.cardsButton.isEnabled = false;
		this.gameViewController.doneButton.isEnabled = false;

		NGUITools.SetActive(this.gameViewController.doneButton.gameObject, true);
		NGUITools.SetActive(this.gameViewController.fortifyButton.gameObject, false);

		this.gameViewController.statusLabel.text = Localization.Localize("SelectNation");
	}
}
