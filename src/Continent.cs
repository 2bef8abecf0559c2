/*
 * Holds the nations of one continent and answers ownership and troop questions about them by
 * scanning the nations list on each call. Nothing is cached, so results follow the nations'
 * current Owner and Troops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Continent : MonoBehaviour{

    public List<Nation> nations;
    
    /// <summary>
    /// Returns true only when every nation has this owner. An empty nations list gives true.
    /// </summary>
    public bool IsOwnedBy(Player player)
    {
        foreach(Nation n in nations) 
        {
            if (n.Owner != player)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Returns the owner's nation with the most connections, or null if the owner holds none here.
    /// The strict comparison keeps the earlier nation on ties.
    /// </summary>
    public Nation GetMostConnectedNation(Player owner)
    {
        Nation mostConnectedNation = null;
        foreach (Nation nation in nations)
        {
            if (nation.Owner == owner)
            {
                if (mostConnectedNation == null || nation.connections.Count > mostConnectedNation.connections.Count)
                {
                    mostConnectedNation = nation;
                }
            }
        }
        return (mostConnectedNation);
    }

    /// <summary>
    /// Among unowned nations, picks the one bordering the most nations held by owner. Because the
    /// count starts at 0 and the test is &gt;=, any unowned nation qualifies and ties go to the
    /// later nation in the list. Example: friendly counts 2, 0, 2 pick the third nation. It returns
    /// null only when every nation has an owner.
    /// </summary>
    public Nation GetEmptyNationWithMostFriendlyConnections(Player owner)
    {
        Nation mostConnectedNation = null;
        float largestFriendlyConnectionCount = 0;

        foreach (Nation nation in nations)
        {
            if (nation.Owner == null)
            {
                float friendlyConnectionCount = 0;
                foreach (Nation connectedNation in nation.connections)
                {
                    if (connectedNation.Owner == owner)
                    {
                        friendlyConnectionCount++;
                    }
                }

                if (friendlyConnectionCount >= largestFriendlyConnectionCount)
                {
                    mostConnectedNation = nation;
                    largestFriendlyConnectionCount = friendlyConnectionCount;
                }
            }
        }
        return (mostConnectedNation);
    }

    public int GetNationCountOwnedBy(Player player)
    {
        int count = 0;
        foreach (Nation nation in nations)
        {
            if (nation.Owner == player)
            {
                count++;
            }
        }
        return (count);
    }

    /// <summary>
    /// Adds up troops only on nations whose Owner is this player.
    /// </summary>
    public int GetTroopCountOwnedBy(Player player)
    {
        int troopCount = 0;
        foreach (Nation nation in nations)
        {
            if (nation.Owner == player)
            {
                troopCount += nation.Troops;
            }
        }
        return (troopCount);
    }

    /// <summary>
    /// Sums troops on every nation, whatever its owner.
    /// </summary>
    public int GetTroopCount()
    {
        int troopCount = 0;
        foreach (Nation nation in nations)
        {
            troopCount += nation.Troops;
        }
        return (troopCount);
    }
}
