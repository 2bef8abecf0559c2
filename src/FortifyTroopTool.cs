/*
 * Lets the local player move troops one at a time between their own connected nations. A first tap
 * picks a source nation. The SelectedNation setter then clears and rebuilds the highlight glow,
 * plus one arrow for each connection the local player owns, and LateUpdate re-aims those arrows
 * every frame. Later taps on a connected own nation queue a one-troop move action, which is also
 * sent as an online message in online games. Tapping the source again clears the selection.
 */
using UnityEngine;
using System.Collections.Generic;

public class FortifyTroopTool : LocalPlayerTool
{
	/// <summary>
	/// Null while nothing is chosen; assigning through the SelectedNation setter, not this field,
	/// is what rebuilds the glow and arrows.
	/// </summary>
	private Nation selectedNation;
	private GameObject selectedNationGlow;
	public Object arrowPrefab;
	public AudioClip errorAudioClip;
	/// <summary>
	/// Holds one arrow per connection of the selected nation that the local player owns, in
	/// connection order; LateUpdate indexes it in that same order.
	/// </summary>
	private List<GameObject> arrows;
	public Nation SelectedNation {
		get {
				return selectedNation;
		}
		// Old arrows and glow are removed before the field changes, so whatever is drawn belongs
		// to the new value; setting null just clears them and refreshes the status text.
		set { 
			DeleteArrows();
			DeleteSelectedNationGlow();
			selectedNation = value;
			if(selectedNation != null) {
				CreateArrows();
				CreateSelectedNationGlow();
			}
			UpdateUserInterface();
		}
	}
	/// <summary>
	/// Created in Awake so DeleteArrows, called from OnDisable and the setter, always has a list to
	/// walk.
	/// </summary>
	private void Awake() {
		arrows = new List<GameObject>();
	}
	
	public override void OnEnable() {
		base.OnEnable();
		// Resets the field directly rather than through the setter, so no arrows or glow are built
		// or removed here.
		selectedNation = null;
	}
	
	public override void OnDisable() {
		base.OnDisable();
		DeleteArrows();
		DeleteSelectedNationGlow();
	}

	private void CreateSelectedNationGlow() {
		// Parenting the glow under the nation makes it follow that nation's transform.
		selectedNationGlow = Glow.CreateGlowFor(selectedNation);
		selectedNationGlow.transform.parent = selectedNation.transform;
	}

	private void DeleteSelectedNationGlow() {
		if(selectedNationGlow != null) {
			Object.Destroy(selectedNationGlow);
		}	
	}

	private void DeleteArrows() {
		foreach(GameObject arrow in arrows) {
			Object.Destroy(arrow);
		}
		arrows.Clear();
	}
	
	private void CreateArrows() {
		// Clears leftover arrows so repeated calls never stack duplicates.
		if (arrows.Count > 0) {
			DeleteArrows();
		}
		
		if (selectedNation != null) {

			foreach(Nation toNation in selectedNation.connections) {

				// Only connections to nations the local player owns get an arrow, matching the
				// owner check OnTap applies before moving.
				if (toNation.Owner != localPlayer) continue;

				Vector3 targetDir = toNation.TankPosition() - selectedNation.TankPosition();
				// Tanks more than 2 units apart are treated as linked across the board edge and
				// get an edge arrow instead of one spanning the board.
				if(Mathf.Abs(targetDir.magnitude) > 2.0f) {
					HandleOutOfBoardConnection(targetDir);
				} else {
					Vector3 forward = targetDir.normalized;
					
					Vector3 up = Vector3.up;			
					// Angle between straight up and the direction in degrees, 0 to 180; when the
					// direction points left (negative x) it becomes 360 minus that. E.g. (1,0,0)
					// gives 90, (-1,0,0) gives 270 and (0,-1,0) gives 180.
					float angle = 180 * Mathf.Acos(Vector3.Dot(up, forward)) / Mathf.PI;
					if (up.x > forward.x)
						angle = 360 - angle;
					
					GameObject arrow = Instantiate(arrowPrefab) as GameObject;
					arrow.transform.Rotate(Vector3.back * angle);
					// Placed halfway between the two tanks, offset 0.01 on z.
					arrow.transform.position = forward*targetDir.magnitude*0.5f + selectedNation.TankPosition() + new Vector3(0, 0, 0.01f);
					arrows.Add(arrow);
				}
			}
		}
	}

	/// <summary>
	/// Builds the single arrow for a wrapped connection. A far nation to the right gives 90 degrees
	/// at the source tank; otherwise the arrow gets 270 degrees and sits 0.2 units from the tank,
	/// away from the far nation. LateUpdate overwrites both values later.
	/// </summary>
	private void HandleOutOfBoardConnection(Vector3 dir) {
		if(dir.x > 0) {
			// Alaska to kamchatka
			GameObject arrow = Instantiate(arrowPrefab) as GameObject;
			float angle = 90;
			arrow.transform.Rotate(Vector3.back * angle);
			arrow.transform.position = selectedNation.TankPosition() + new Vector3(0, 0, 0.01f);
			arrows.Add(arrow);
			
		} else {
			// Kamchatka to alaska
			GameObject arrow = Instantiate(arrowPrefab) as GameObject;
			float angle = 270;
			arrow.transform.Rotate(Vector3.back * angle);
			arrow.transform.position = -dir.normalized*0.2f + selectedNation.TankPosition() + new Vector3(0, 0, 0.01f);
			arrows.Add(arrow);
		}
	}
	/// <summary>
	/// Re-aims every arrow each frame from current tank positions, assigning rotation absolutely so
	/// it does not accumulate. It walks connections with the same owner filter as CreateArrows and
	/// advances i only on matches, so arrows[i] is the arrow built for that nation as long as
	/// ownership is unchanged since creation.
	/// </summary>
	private void LateUpdate() {
		if(selectedNation != null && arrows != null && arrows.Count > 0) {
			int i = 0;
			foreach(Nation nation in selectedNation.connections) {
				if (nation.Owner != localPlayer) continue;

				Vector3 targetDir = nation.TankPosition() - selectedNation.TankPosition();
				GameObject arrow = arrows[i];
				
				if(Mathf.Abs(targetDir.magnitude) > 2.0f) {
					// Wrapped connection: a far nation to the right, e.g. targetDir (10,0,0), gets
					// 270, the angle a short leftward arrow gets, and sits 0.2 units on the side
					// facing away from it.
					float angle = targetDir.x > 0 ? 270 : 90;
					arrow.transform.localEulerAngles = Vector3.back * angle;
					arrow.transform.position = -targetDir.normalized*0.2f + selectedNation.TankPosition() + new Vector3(0, 0, 0.01f);
				} else {
					Vector3 forward = targetDir.normalized;
					
					Vector3 up = Vector3.up;			
					float angle = 180 * Mathf.Acos(Vector3.Dot(up, forward)) / Mathf.PI;
					if (up.x > forward.x)
						angle = 360 - angle;
					
					arrow.transform.localEulerAngles = Vector3.back * angle;
					arrow.transform.position = forward*targetDir.magnitude*0.5f + selectedNation.TankPosition() + new Vector3(0,0,0.01f);
				}
				
				i++;
			}	
		}
	}
	
	/// <summary>
	/// A first tap selects a source, which must be the local player's, have a friendly connection
	/// and have troops free to move. Tapping the selected nation clears it. Tapping a connected own
	/// nation queues a one-troop move and keeps the selection, so each further tap moves one more.
	/// </summary>
	public override void OnTap (Nation nation)
	{
		if(nation == null) return;
		if(selectedNation == null) {
			if(nation.Owner == localPlayer && nation.HasFriendlyConnection()) {
				if(nation.NumberOfTroopsAvailableForMovement > 0) {
					SelectedNation = nation;
				} else {
					NGUITools.PlaySound(errorAudioClip);
					gameViewController.statusLabel.text = Localization.Localize("NoTroopsToMove");				
				}
			} else {
				NGUITools.PlaySound(errorAudioClip);
				// Error text appears only when the nation has no friendly connection; a tap on
				// another player's nation that has one only plays the sound.
				if(!nation.HasFriendlyConnection()) {
					if(nation.NumberOfTroopsAvailableForMovement > 0) {
						gameViewController.statusLabel.text = Localization.Localize("NowhereToMove");				
					} else {
						gameViewController.statusLabel.text = Localization.Localize("NoTroopsToMove");				
					}
				}
			}
			// Returns before UpdateUserInterface so the error text just set is not replaced; a
			// successful selection has already refreshed the UI through the setter.
			return;
		} else if(selectedNation == nation) {
			SelectedNation = null;
		} else {
			if(selectedNation.IsConnectedTo(nation)) {
				if(nation.Owner == localPlayer) {
					// The count of 1 here matches the Troops value sent in the online message.
					MoveTroopAction action = ActionFactory.Instance.CreateMoveTroopAction(localPlayer, selectedNation, nation, 1);
					if(gameViewController.OnlineGame){
						PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.MOVE_TROOP_MESSAGE, localPlayer, action.ActionId);
						message.ActionData.Add("FromNationId", selectedNation.nationId);
						message.ActionData.Add("ToNationId", nation.nationId);
						message.ActionData.Add("Troops", 1);
						message.Send();
					}
					localPlayer.AddActionToQueue(action);
				} else {
					NGUITools.PlaySound(errorAudioClip);
				}
			} else {
				NGUITools.PlaySound(errorAudioClip);
			}	
		}
		
		UpdateUserInterface();
	}
	
	public override void OnLongPress (Nation nation)
	{
		OnTap(nation);
	}
	
	/// <summary>
	/// The status text depends only on whether a source is selected; the done button stays enabled
	/// and the card buttons stay off throughout this tool.
	/// </summary>
	public override void UpdateUserInterface ()
	{
		gameViewController.cardsButton.isEnabled = false;
		NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
		gameViewController.doneButton.isEnabled = true;
		gameViewController.menuButton.isEnabled = true;
		gameViewController.infoButton.isEnabled = true;
		
		if(selectedNation == null) {
			gameViewController.statusLabel.text = Localization.Localize("SelectNationToMoveFrom");
		} else {
			gameViewController.statusLabel.text = Localization.Localize("SelectNationToMoveTo");
		}
		NGUITools.SetActive(gameViewController.doneButton.gameObject, true);
		NGUITools.SetActive(gameViewController.fortifyButton.gameObject, false);
	}
}
