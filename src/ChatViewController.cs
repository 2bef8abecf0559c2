/*
 * Drives a slide-in chat panel. It keeps a grid of player cells in step with the server's player
 * list, sends typed messages, and appends incoming ones to a single text label. playerList holds
 * the Hashtables last applied, and new lists are matched against it by UserId. Selecting a cell
 * sets toUserId, which turns the next send into a private message; unselecting sets it back to 0,
 * meaning everyone. Update keeps a single selection by unselecting every cell other than
 * PlayerCell.SelectedCell.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HTTP;

public class ChatViewController : MonoBehaviour, IFocusable
{
	public UIGrid playerCellList;
	public UnityEngine.Object playerCellPrefab;
	/// <summary>
	/// Entries are Hashtables with UserId as a double and Alias as a string.
	/// </summary>
	public ArrayList playerList;
	public TweenPosition tweenPos;
	public UILabel chatMessagesLabel;
	public UIInput sendMessageInput;
	public long roomId;

	private long toUserId;
	public bool opened;

	void Awake()
	{
		playerList = new ArrayList ();
		opened = false;
	}

	void Update()
	{
		for(int i = 0; i < playerCellList.transform.childCount; i++) {
			var cell = playerCellList.transform.GetChild (i);
			if (!cell.gameObject.GetComponent<PlayerCell> ().Equals (PlayerCell.SelectedCell)) {
				cell.gameObject.GetComponent<PlayerCell> ().Unselect ();
			}
		}
	}

	/// <summary>
	/// Diffs by UserId in two passes. Example: with held ids {1,2,3} and a new list {2,3,4}, the
	/// cell for 1 is destroyed, the survivors are renamed 0 and 1 in their sorted order, and 4 gets
	/// a new cell named 2. Cells for players in both lists are left untouched, so their shown data
	/// is not refreshed.
	/// </summary>
	public void UpdatePlayerList(ArrayList newPlayerList)
	{
		List<Transform> activeCells = new List<Transform>();
		for(int i = 0; i < this.playerCellList.transform.childCount; i++) {
			Transform cell = this.playerCellList.transform.GetChild (i);
			if (cell && NGUITools.GetActive(cell.gameObject)) {
				activeCells.Add (cell);
			}
		}
		activeCells.Sort (UIGrid.SortByName);
		ArrayList removedPlayers = new ArrayList ();
		int columnCount = 0;


		// Remove the dead ones
		foreach(Hashtable cell in this.playerList) {
			bool found = false;
			double oldId = (double)cell["UserId"];
			// Look for a match
			foreach(Hashtable cellCheck in newPlayerList) {
				double id = (double)cellCheck["UserId"];
				if (id == oldId) {
					found = true;
					break;
				}
			}
			if (!found) {
				removedPlayers.Add(cell);
				Transform deadCell = null;
				foreach(Transform child in playerCellList.transform) {
					if(child.gameObject.GetComponent<PlayerCell>().UserId == oldId) {
						deadCell = child;
						break;
					}	
				}
				activeCells.Remove(deadCell);
				deadCell.transform.parent = null;
				Destroy (deadCell.gameObject);
			}

			columnCount++;
		}
		// Removal happens after the loop above because playerList cannot change while it is being
		// enumerated.
		foreach (Hashtable removedPlayer in removedPlayers) {
			playerList.Remove (removedPlayer);
		}

		int renameIndex = 0;
		foreach (Transform cell in activeCells) {
			cell.name = renameIndex.ToString (); 
			renameIndex++;
		}

		// Add the new ones
		foreach(Hashtable newCell in newPlayerList) {
			bool found = false;
			double newId = (double)newCell["UserId"];
			// Look for a match
			foreach(Hashtable cellCheck in playerList) {
				double id = (double)cellCheck["UserId"];
				if (id == newId) {
					found = true;
					break;
				}
			}
			if (!found) {
				playerList.Add(newCell);
				GameObject newGameObject = Instantiate( playerCellPrefab ) as GameObject;
				newGameObject.name = renameIndex.ToString();
				PlayerCell cell = newGameObject.GetComponent<PlayerCell>();
				cell.ConfigureWith(newCell);
				cell.controller = this;
				
				// put 'er in
				newGameObject.transform.parent = this.playerCellList.transform;
				
				newGameObject.transform.localScale = Vector3.one;
				newGameObject.transform.localPosition = Vector3.zero;
				
				renameIndex++;
			}
		}
		// Lays out the grid once, after all removals and additions.
		this.playerCellList.Reposition ();
	}

	/// <summary>
	/// Disabling the collider first stops the panel from taking input while it slides out; Open
	/// reverses each step.
	/// </summary>
	public void Close() {
		tweenPos.GetComponent<Collider> ().enabled = false;
		tweenPos.Play (false);
		FocusController.Instance.Remove (this);
		opened = false;
	}

	void Open() {
		tweenPos.GetComponent<Collider>().enabled = true;
		tweenPos.Play (true);
		FocusController.Instance.Push (this);
		opened = true;
	}

	/// <summary>
	/// Returns null when no entry has that id, and string.Format then renders the null as empty
	/// text.
	/// </summary>
	string GetUserAlias(long targetId) {
		string targetAlias = null;
		foreach (Hashtable cell in playerList) {
			if((double)cell["UserId"] == targetId) {
				targetAlias = cell["Alias"] as string;
				break;
			}
		}
		return targetAlias;
	}

	/// <summary>
	/// An empty input sends nothing. After sending, the message is echoed into the local log,
	/// tagged as a PM when a player is selected.
	/// </summary>
	void Send ()
	{
		string text = sendMessageInput.text;
		if (text == null || text.Length == 0) {
			return;
		}
		Hashtable data = new Hashtable ();
		data.Add ("Command", "ChatMessage");
		data.Add ("To", toUserId);
		data.Add ("From", Online.localUserAlias);
		data.Add ("Text", text);
		data.Add ("RoomId", roomId);
		Online.Send (data);

		if (toUserId != 0) {
			string targetAlias = GetUserAlias(toUserId);
			string newMessage = chatMessagesLabel.text + string.Format ("PM to {0}: {1}\n", targetAlias, text);
			chatMessagesLabel.text = newMessage;
		} else {
			string newMessage = chatMessagesLabel.text + string.Format ("{0}: {1}\n", Online.localUserAlias, text);
			chatMessagesLabel.text = newMessage;
		}
		sendMessageInput.text = string.Empty;
	}

	/// <summary>
	/// To is 0 for public messages. A private message addressed to someone else leaves the log
	/// unchanged.
	/// </summary>
	public void ReceivedMessage(Hashtable ht) {

		string text = ht["Text"] as string;
		long to = (long)((double)ht["To"]);
		string from = ht["From"] as string;

		string newMessage = null;
		if(to != 0) {
			if(to == Online.localUserId) {
				newMessage = chatMessagesLabel.text + string.Format ("PM from {0}: {1}\n", from, text);
			} else {
				newMessage = chatMessagesLabel.text;
			}
		} else {
			newMessage = chatMessagesLabel.text + string.Format ("{0}: {1}\n", from, text);
		}
		chatMessagesLabel.text = newMessage;
	}

	public void PlayerSelected(long userId) {
		toUserId = userId;
	}

	/// <summary>
	/// The argument is ignored, so any unselect returns sending to public.
	/// </summary>
	public void PlayerUnSelected(long userId) {
		toUserId = 0;
	}
		
}
