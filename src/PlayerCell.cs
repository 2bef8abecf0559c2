/*
 * Shows one player in a chat list and tracks a single selection across all cells through the
 * static selectedCell. Clicking a cell toggles its highlight and tells the ChatViewController
 * which user id was selected or unselected, first unhighlighting any previously selected cell.
 */
using UnityEngine;
using System.Collections;

public class PlayerCell : MonoBehaviour {
	
	public UILabel playerNameLabel;
	public UISprite backgroundSprite;
	public ChatViewController controller;
	
	// public variables
	public long UserId { get { return userId; } }
	public static PlayerCell SelectedCell { get { return selectedCell; } }
	
	// private variables
	private long userId;
	
	private static PlayerCell selectedCell;
	
	void Start() {
		UIButtonMessage buttonMessage = GetComponent<UIButtonMessage>();
		buttonMessage.target = gameObject;
		buttonMessage.functionName = "ClickEvent";
		
		selectedCell = null;
	}
	
	// Update is called once per frame
	void Update () {
	}
	
	public void ConfigureWith(Hashtable playerHt) {
		playerNameLabel.text = (playerHt["Alias"] as string);
		// The user id arrives as a double in the parsed table and is cast to long.
		userId = (long) ((double) playerHt["UserId"]);
	}
	
	public void ClickEvent() {
		// Flips alpha between 0 and 255: 0 + 255 gives 255, and 255 + 255 gives 510 % 510 = 0.
		backgroundSprite.alpha = (backgroundSprite.alpha + 255)%510;
		
		if (selectedCell != this) {
			if (selectedCell != null) {
				selectedCell.Unselect();
			}
			
			controller.PlayerSelected(userId);
			selectedCell = this;
		} else {
			controller.PlayerUnSelected(userId);
			selectedCell = null;
		}
	}
	
	public void Unselect() {
		backgroundSprite.alpha = 0f;
	}
}
