/*
 * Runs the two-tap attack step. The first tap picks one of the local player's nations that can
 * attack, and the second picks a connected enemy nation and queues an attack action; in online
 * games that action is also sent with its losses and dice. Setting SelectedNation keeps the arrows
 * and highlight in step, tearing down the old ones when the selection changes, building new ones
 * for a non-null selection and refreshing the buttons. CreateArrows and LateUpdate walk the
 * selected nation's connections with the same filter, so the arrows list lines up by index with
 * the attackable neighbours. OnEnable clears both nations, and OnDisable destroys the arrows and
 * highlight.
 */
using UnityEngine;
using System.Collections.Generic;

public class AttackNationTool : LocalPlayerTool {
    //Selected Nation
    private Nation selectedNation;
    public Nation SelectedNation {
        get {
            return selectedNation;
        }
        set {
            Nation prevSelected = selectedNation;
            selectedNation = value;
            // Teardown runs only on a change, so assigning null after a selection removes the
            // arrows and highlight, while assigning null again only refreshes the interface.
            if (selectedNation != prevSelected) {
                DeleteArrows();
                DeleteSelectedNationGlow();
            }
            if (selectedNation != null) {
                CreateArrows();
                CreateSelectedNationGlow();
            }
            UpdateUserInterface();
        }
    }

    //Nation to attack
    public Nation nationToAttack;

    //Audio Clips
    public AudioClip errorAudioClip;

    // Arrow Prefab
    public Object arrowPrefab;

    // List of arrows
    private List<GameObject> arrows;

    private GameObject selectedNationGlow;

    // Monobehaviour

    void Awake() {
        arrows = new List<GameObject>();
    }
    #region implemented abstract members of Tool

    public override void OnEnable() {
        base.OnEnable();
        // The fields are cleared directly rather than through SelectedNation, so no arrows or
        // highlight are touched here; OnDisable is what removes them.
        selectedNation = null;
        nationToAttack = null;
    }

    public override void OnDisable() {
        base.OnDisable();
        DeleteArrows();

        DeleteSelectedNationGlow();

    }

    private void DeleteArrows() {
        foreach (GameObject arrow in arrows) {
            Destroy(arrow);
        }
        arrows.Clear();
    }

    /// <summary>
    /// Draws one arrow per neighbour that is neither the local player's nor owned by a player the
    /// local player may not attack, in the order of selectedNation.connections.
    /// </summary>
    private void CreateArrows() {
        if (arrows.Count > 0) {
            DeleteArrows();
        }

        if (selectedNation != null) {
            foreach (Nation nation in selectedNation.connections) {
                if (nation.Owner == localPlayer) {
                    continue;
                } else if (localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
                    continue;
                }

                Vector3 dir = nation.TankPosition() - selectedNation.TankPosition();
                // Neighbours whose tanks are more than 2 units apart are handled as lying across
                // the board edge and get an edge arrow instead of one pointing at them.
                if (Mathf.Abs(dir.magnitude) > 2) {
                    // handle nations in other side of the board
                    HandleOutOfBoardConnection(dir);
                } else {
                    Vector3 dirN = dir.normalized;
                    Vector3 up = Vector3.up;

                    // Angle from straight up to the direction, 0 to 180 degrees; acos cannot tell
                    // left from right, so a direction with negative x becomes 360 minus that.
                    // Example: direction (1, 0) gives 90, while (-1, 0) gives 90 and then 270.
                    float angle = Mathf.Rad2Deg * Mathf.Acos(Vector3.Dot(up, dirN));

                    // zX >= Ax
                    if (up.x > dirN.x) {
                        angle = 360 - angle;
                    }

                    GameObject arrow = Instantiate(arrowPrefab) as GameObject;
                    arrow.transform.Rotate(Vector3.back * angle);
                    // The arrow sits halfway between the two tanks, nudged 0.01 on z; for tanks at
                    // (0, 0) and (1, 1) it lands at (0.5, 0.5, 0.01), rotated 45 degrees.
                    arrow.transform.position = dirN * dir.magnitude * 0.5f + selectedNation.TankPosition() + new Vector3(0f, 0f, 0.01f);
                    arrows.Add(arrow);
                }
            }
        }
    }

    /// <summary>
    /// A positive x offset gets an arrow rotated 90 degrees placed on the selected nation's tank;
    /// any other offset gets one rotated 270 degrees, placed 0.2 units along the opposite of the
    /// offset.
    /// </summary>
    private void HandleOutOfBoardConnection(Vector3 dir) {
        // left arrow
        if (dir.x > 0) {
            GameObject leftArrow = Instantiate(arrowPrefab) as GameObject;
            float angle = 90;
            leftArrow.transform.Rotate(Vector3.back * angle);
            leftArrow.transform.position = selectedNation.TankPosition() + new Vector3(0, 0f, 0.01f);
            arrows.Add(leftArrow);
        } else {
            GameObject rightArrow = Instantiate(arrowPrefab) as GameObject;
            float angle = 270;
            rightArrow.transform.Rotate(Vector3.back * angle);
            rightArrow.transform.position = (-dir).normalized * 0.2f + selectedNation.TankPosition() + new Vector3(0, 0f, 0.01f);
            arrows.Add(rightArrow);
        }
    }

    // Update arrows, as nations could have had their armies changed on them
    void LateUpdate() {
        // Reuses the arrows in creation order, so the skip rules here must stay identical to
        // CreateArrows or arrows[i] would match the wrong neighbour or run past the list.
        if (selectedNation != null && arrows != null && arrows.Count > 0) {
            int i = 0;
            foreach (Nation nation in selectedNation.connections) {
                if (nation.Owner == localPlayer) {
                    continue;
                } else if (localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
                    continue;
                }

                Vector3 dir = nation.TankPosition() - selectedNation.TankPosition();
                GameObject arrow = arrows[i];
                // For a neighbour across the edge, the rotation is set to 270 for positive x and
                // 90 otherwise, and the arrow is placed 0.2 units opposite the offset.
                if (Mathf.Abs(dir.magnitude) > 2) {
                    // handle nations in other side of the board
                    float angle = dir.x > 0 ? 270 : 90;
                    arrow.transform.localEulerAngles = (Vector3.back * angle);
                    arrow.transform.position = (-dir).normalized * 0.2f + selectedNation.TankPosition() + new Vector3(0, 0f, 0.01f);
                    i++;
                } else {
                    Vector3 dirN = dir.normalized;
                    Vector3 up = Vector3.up;

                    float angle = Mathf.Rad2Deg * Mathf.Acos(Vector3.Dot(up, dirN));

                    // zX >= Ax
                    if (up.x > dirN.x) {
                        angle = 360 - angle;
                    }

                    // Assigning localEulerAngles replaces the rotation rather than adding to it as
                    // Rotate did at creation, so the arrow does not turn further each frame.
                    arrow.transform.localEulerAngles = Vector3.back * angle;
                    arrow.transform.position = dirN * dir.magnitude * 0.5f + selectedNation.TankPosition() + new Vector3(0f, 0f, 0.01f);
                    i++;
                }
            }

        }
    }

    private void CreateSelectedNationGlow() {
        selectedNationGlow = Glow.CreateGlowFor(selectedNation);
        selectedNationGlow.transform.parent = selectedNation.transform;
    }

    private void DeleteSelectedNationGlow() {
        Destroy(selectedNationGlow);
    }

    public override void OnTap(Nation nation) {
        // Once both source and target are set, the attack has been queued and taps are ignored
        // until OnEnable clears them.
        if (selectedNation != null && nationToAttack != null) {
            return;
        }

        if (nation == null) {
            return;
        }

        if (selectedNation == null) {
            if (nation.Owner == localPlayer) {
                // A source must be owned by the local player, not be in
                // NationsUnavailableForAttack, hold more than one troop and touch an enemy; each
                // failure sets its own status text, except a foreign nation, which only plays the
                // error sound.
                if (!localPlayer.NationsUnavailableForAttack.Contains(nation)) {
                    if (nation.Troops > 1) {
                        if (nation.HasEnemyConnection()) {
                            SelectedNation = nation;
                        } else {
                            // error sound
                            gameViewController.statusLabel.text = Localization.Localize("NoEnemyToAttack");
                            NGUITools.PlaySound(errorAudioClip);
                        }
                    } else {
                        // error sound
                        gameViewController.statusLabel.text = Localization.Localize("NoOffensiveTroops");
                        NGUITools.PlaySound(errorAudioClip);
                    }
                } else {
                    // play error sound
                    gameViewController.statusLabel.text = Localization.Localize("GeneralAssassinated");
                    NGUITools.PlaySound(errorAudioClip);
                }
            } else {
                // error sound
                NGUITools.PlaySound(errorAudioClip);
            }
        } else {
            // Second step attack to another country
            if (nation.Owner == null || nation.Owner != localPlayer) {
                // Clicked country owned by someone else
                if (selectedNation.IsConnectedTo(nation)) {
                    if (!localPlayer.PlayersUnavailableForAttack.Contains(nation.Owner)) {
                        nationToAttack = nation;
                        AttackAction attackAction = ActionFactory.Instance.CreateAttackAction(localPlayer, selectedNation, nationToAttack);

						// Online Play: Send Action to other players
						if (gameViewController.OnlineGame) {
							PlayerActionMessage playerAction = new PlayerActionMessage(OnlineMessage.ATTACK_MESSAGE, localPlayer, attackAction.ActionId);
							playerAction.ActionData.Add("FromNationId", selectedNation.nationId);
							playerAction.ActionData.Add("ToNationId", nationToAttack.nationId);
							// Losses and dice come from the action CreateAttackAction already
							// built; the dice lists are added only when present.
							playerAction.ActionData.Add("AttackingLosses", attackAction.AttackingLosses);
							playerAction.ActionData.Add("DefendingLosses", attackAction.DefendingLosses);
							if (attackAction.AttackingDice != null) {
								playerAction.ActionData.Add("AttackingDice", attackAction.AttackingDice.ToArray());
							}
							if (attackAction.DefendingDice != null) {
								playerAction.ActionData.Add("DefendingDice", attackAction.DefendingDice.ToArray());
							}
							playerAction.Send();
						}

                        localPlayer.AddActionToQueue(attackAction);
                    } else {
                        gameViewController.statusLabel.text = Localization.Localize("CannotAttackAlly");
                        NGUITools.PlaySound(errorAudioClip);
                    }
                } else {
                    gameViewController.statusLabel.text = Localization.Localize("OutOfReach");
                    NGUITools.PlaySound(errorAudioClip);
                }
            } else if (nation == selectedNation) {
                // Second step clicked on the same country
                SelectedNation = null;
            } else if (nation.Owner == localPlayer && nation.Troops > 1) {
                SelectedNation = null;
                OnTap(nation);
            }
        }
    }

    public override void OnLongPress(Nation nation) {
        // While a source is selected, a long press on one of the local player's nations does
        // nothing, so it cannot switch or clear the selection the way a tap can.
        if (selectedNation == null || nation == null || nation.Owner != localPlayer) {
            OnTap(nation);
        }
    }

    public override void UpdateUserInterface() {
        NGUITools.SetActive(gameViewController.cancelCardButton.gameObject, false);
        NGUITools.SetActive(gameViewController.cardsButton.gameObject, true);

        // The cards button is enabled only when the player holds at least one card; the done
        // button is enabled but hidden while the fortify button is shown.
        gameViewController.cardsButton.isEnabled = localPlayer.Cards.Count > 0;
        gameViewController.doneButton.isEnabled = true;

        if (selectedNation == null) {
            gameViewController.statusLabel.text =
                Localization.Localize("SelectNationToAttackFrom");
        } else {
            gameViewController.statusLabel.text =
                Localization.Localize("SelectNationToAttackTo");
        }
        gameViewController.infoButton.isEnabled = true;
        gameViewController.menuButton.isEnabled = true;
        NGUITools.SetActive(gameViewController.doneButton.gameObject, false);
        NGUITools.SetActive(gameViewController.fortifyButton.gameObject, true);
        gameViewController.fortifyButton.isEnabled = true;
    }

    #endregion

}
