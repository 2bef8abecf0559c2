/*
 * Moves troops one at a time from one nation into a fixed neighbour. Init must set both nations
 * before the component is enabled, since OnEnable builds the glow on the source and one arrow
 * between the two, and LateUpdate re-aims that arrow every frame. Tapping the target queues a
 * one-troop move, tapping the source hands control to the attack tool, and any other tap plays an
 * error sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class MoveTroopTool : LocalPlayerTool {
	
	private Nation fromNation;
	private Nation toNation;
	private int maxNumberOfTroopsToMove;
	public Object arrowPrefab;
	public AudioClip errorAudioClip;
	
	private List<GameObject> arrows;
	private GameObject fromNationGlow;
	
	public int MaxNumberOfTroopsToMove {
		get {
			return maxNumberOfTroopsToMove;
		}
		set {
			maxNumberOfTroopsToMove = value;
		}
	}
	
	private void Awake() {
		arrows = new List<GameObject>();
	}
	
	/// <summary>
	/// Only stores the values; nothing is drawn until OnEnable.
	/// </summary>
	public void Init(Nation fromNation, Nation toNation, int maxNumberOfTroopsToMove) {
		this.fromNation = fromNation;
		this.toNation = toNation;
		this.maxNumberOfTroopsToMove = maxNumberOfTroopsToMove;
	}
	
	public override void OnEnable() {
		base.OnEnable();
		CreateArrows();
		CreateSelectedNationGlow();
	}
	
	public override void OnDisable() {
		base.OnDisable();
		DeleteArrows();
		DeleteSelectedNationGlow();
	}

	private void CreateSelectedNationGlow() {
		fromNationGlow = Glow.CreateGlowFor(fromNation);
		fromNationGlow.transform.parent = fromNation.transform;
	}

	private void DeleteSelectedNationGlow() {
		Object.Destroy(fromNationGlow);
	}
	
	private void DeleteArrows() {
		foreach(GameObject arrow in arrows) {
			Object.Destroy(arrow);
		}
		arrows.Clear();
	}
	
	/// <summary>
	/// Recomputes rotation and position from current tank positions and assigns them absolutely, so
	/// repeated calls do not accumulate. Short links use the same angle rule as the fortify arrows,
	/// e.g. direction (0,1,0) gives 0 and (-1,0,0) gives 270, with the arrow halfway between the
	/// tanks. Links longer than 2 units count as crossing the board edge.
	/// </summary>
	private void UpdateArrowPosition(GameObject arrowGO) {
		Vector3 vecToTargetNation = toNation.TankPosition() - fromNation.TankPosition();
		if(Mathf.Abs(vecToTargetNation.magnitude) > 2.0f) {
			// Wrapped link: a target far to the right (x > 0) gets 270, the angle of a short
			// leftward arrow, and the arrow sits 0.2 units from the source on the side away from
			// the target.
			float angle = vecToTargetNation.x > 0 ? 270 : 90;
			arrowGO.transform.localEulerAngles = Vector3.back * angle;
			arrowGO.transform.position = -vecToTargetNation.normalized*0.2f + fromNation.TankPosition() + new Vector3(0, 0, 0.01f);
		} else {
			Vector3 forward = vecToTargetNation.normalized;
			
			Vector3 up = Vector3.up;			
			float angle = 180 * UnityEngine.Mathf.Acos(UnityEngine.Vector3.Dot(up, forward)) / UnityEngine.Mathf.PI;
			if (up.x > forward.x)
				angle = 360 - angle;

			arrowGO.transform.localEulerAngles = Vector3.back * angle;
			arrowGO.transform.position = forward*vecToTargetNation.magnitude*0.5f + fromNation.TankPosition() + new Vector3(0,0,0.01f);
		}
	}
	
	/// <summary>
	/// Leaves exactly one arrow in the list, removing any earlier ones first.
	/// </summary>
	private void CreateArrows() {
		if (arrows.Count > 0) {
			DeleteArrows();
		}
		
		GameObject arrow = Instantiate(arrowPrefab) as GameObject;
		UpdateArrowPosition(arrow);	
		arrows.Add(arrow);
	}

	private void HandleOutOfBoardConnection(Vector3 dir) {
		if(dir.x > 0) {
			// Alaska to kamchatka
			GameObject arrow = Instantiate(arrowPrefab) as GameObject;
			float angle = 90;
			UnityEngine.Debug.Log("Alaska to Kamchatka" + angle);
			arrow.transform.Rotate(Vector3.back * angle);
			arrow.transform.position = fromNation.TankPosition() + new Vector3(0, 0, 0.01f);
			arrows.Add(arrow);

		} else {
			// Kamchatka to alaska
			GameObject arrow = Instantiate(arrowPrefab) as GameObject;
			float angle = 270;
			UnityEngine.Debug.Log("Kamchatka to Alaska" + angle);
			arrow.transform.Rotate(Vector3.back * angle);
			arrow.transform.position = -dir.normalized*0.2f + fromNation.TankPosition() + new Vector3(0, 0, 0.01f);
			arrows.Add(arrow);
		}
	}
	
	private void LateUpdate() {
		if(arrows != null && arrows.Count > 0) {
			foreach(GameObject arrow in arrows) {
				UpdateArrowPosition(arrow);
			}


		}
	}
	
	public override void OnTap (Nation nation)
	{
		// Requires more than one troop on the source, so at least one always stays behind; each
		// accepted tap moves one troop and the tool stays active.
		if(nation == toNation && fromNation.Troops > 1) {
			MoveTroopAction action = ActionFactory.Instance.CreateMoveTroopAction(localPlayer, fromNation, toNation, 1);
			if(gameViewController.OnlineGame) {
				PlayerActionMessage message = new PlayerActionMessage(OnlineMessage.MOVE_TROOP_MESSAGE, localPlayer, action.ActionId);
				message.ActionData.Add("FromNationId", fromNation.nationId);
				message.ActionData.Add("ToNationId", toNation.nationId);
				message.ActionData.Add("Troops", 1);
				message.Send();
			}
			localPlayer.AddActionToQueue(action);
		} else if(nation == fromNation) {
			// Tapping the source again switches to the attack tool.
			gameViewController.ActivatePlayerTool(gameViewController.GetPlayerTool(PlayerTools.ATTACK_NATION_TOOL));
		} else {
			NGUITools.PlaySound(errorAudioClip);
		}
	}
	
	public override void OnLongPress (Nation nation)
	{
		OnTap(nation);
	}
	
	/// <summary>
	/// Sets fixed button states and the prompt; nothing here depends on which nations were passed
	/// to Init.
	/// </summary>
	public override void UpdateUserInterface ()
	{
		NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
		gameViewController.cardsButton.isEnabled = false;
		gameViewController.doneButton.isEnabled = true;
		gameViewController.menuButton.isEnabled = true;
		gameViewController.infoButton.isEnabled = true;
		gameViewController.statusLabel.text = Localization.Localize("MoveTroops");
	}
}
