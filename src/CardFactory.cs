/*
 * Draws random cards for the game and numbers them from one running counter. PickCard makes two
 * rolls in 0..99. The first roll picks the card group (attack, defense or special) from the DRAW_*
 * chances. The second roll picks a card inside that group by walking its four chances in order.
 * PickCard(CardType) skips the rolls but takes its id from the same counter, and the public static
 * counts set how strong air raids and reinforcements are.
 */
using UnityEngine;
using System;

public class CardFactory : MonoBehaviour {

    public static int SMALL_AIR_RAID_DESTRUCTION = 2;
    public static int MEDIUM_AIR_RAID_DESTRUCTION = 3;
    public static int NUCLEAR_AIR_RAID_DIRECT_DESTRUCTION = 4;
    public static int NUCLEAR_AIR_RAID_INDIRECT_DESTRUCTION = 1;
    public static int SMALL_REINFORCEMENTS_COUNT = 1;
    public static int MEDIUM_REINFORCEMENTS_COUNT = 2;
    public static int BIG_REINFORCEMENTS_COUNT = 3;

    //chances for each type of actions
    private static int DRAW_ATTACK_CARD_CHANCE = 32;
    /// <summary>
    /// The three group chances add up to 100, so together they cover every value of the first roll.
    /// The same holds for each group's four chances and the second roll.
    /// </summary>
    private static int DRAW_DEFENSE_CARD_CHANCE = 45;
    private static int DRAW_SPECIAL_CARD_CHANCE = 23;

    private static int SMALL_AIR_RAID_CHANCE = 38;
    private static int MEDIUM_AIR_RAID_CHANCE = 27;
    private static int BIG_AIR_RAID_CHANCE = 15;
    private static int ATTACK_BONUS_CHANCE = 20;

    private static int SMALL_REINFORCEMENTS_CHANCE = 25;
    private static int MEDIUM_REINFORCEMENTS_CHANCE = 25;
    private static int BIG_REINFORCEMENTS_CHANCE = 25;
    private static int DEFENSE_BONUS_CHANCE = 25;

    private static int STEAL_CARD_CHANCE = 25;
    private static int FORCED_ALIANCE_CHANCE = 25;
    private static int KILL_THE_GENERAL_CHANCE = 25;
    private static int SABOTAGE_CHANCE = 25;

    // Unity singleton
    public static CardFactory Instance
    {
        // Searches the loaded scene with FindObjectOfType on every access rather than caching the
        // result, and yields null when no CardFactory exists there.
        get
        {
            return GameObject.FindObjectOfType(typeof(CardFactory)) as CardFactory;
        }
    }

    /// <summary>
    /// Next id to hand out. It starts at 0 and both PickCard overloads post-increment it, so picked
    /// cards get ids 0, 1, 2 and so on.
    /// </summary>
    private int nextCardId;

    public static Card CreateCard(CardType cardType, int cardId)
    {
        // Advances the shared counter even though the card takes the caller's cardId, so each
        // CreateCard call makes a later PickCard skip one id.
        CardFactory.Instance.nextCardId++;
        return new Card(cardId, cardType);
    }

    public Card PickCard()
    {
        // UnityEngine.Random.Range with int arguments excludes the upper bound, so both rolls fall
        // in 0..99.
        int cardsLot = UnityEngine.Random.Range(0, 100);
        int cardChance = UnityEngine.Random.Range(0, 100);

        CardType cardType = CardType.SMALL_AIR_RAID;

        // Example: a cardsLot of 50 fails this test, becomes 18 after subtracting 32 and lands in
        // the defense group. A cardsLot of 80 becomes 48, fails the 45 test and lands in the
        // special group.
        if ( cardsLot < DRAW_ATTACK_CARD_CHANCE)
        {
            if (cardChance < SMALL_AIR_RAID_CHANCE)
            {
                cardType = CardType.SMALL_AIR_RAID;
            }
            else
            {
                // Each subtraction shifts the roll so the next chance is tested from zero. A
                // cardChance of 70 becomes 32, misses the 27-wide medium slice, becomes 5 and
                // falls in the 15-wide big slice.
                cardChance -= SMALL_AIR_RAID_CHANCE;
                if (cardChance < MEDIUM_AIR_RAID_CHANCE)
                {
                    cardType = CardType.MEDIUM_AIR_RAID;
                }
                else
                {
                    cardChance -= MEDIUM_AIR_RAID_CHANCE;
                    if (cardChance < BIG_AIR_RAID_CHANCE)
                    {
                        cardType = CardType.BIG_AIR_RAID;
                    }
                    else
                    {
                        cardType = CardType.ATTACK_BONUS;
                    }
                }
            }
        }
        else
        {
            cardsLot -= DRAW_ATTACK_CARD_CHANCE;
            if (cardsLot < DRAW_DEFENSE_CARD_CHANCE)
            {
                if (cardChance < SMALL_REINFORCEMENTS_CHANCE)
                {
                    cardType = CardType.SMALL_REINFORCEMENTS;
                }
                else
                {
                    cardChance -= SMALL_REINFORCEMENTS_CHANCE;
                    if (cardChance < MEDIUM_REINFORCEMENTS_CHANCE)
                    {
                        cardType = CardType.MEDIUM_REINFORCEMENTS;
                    }
                    else
                    {
                        cardChance -= MEDIUM_REINFORCEMENTS_CHANCE;
                        if (cardChance < BIG_REINFORCEMENTS_CHANCE)
                        {
                            cardType = CardType.BIG_REINFORCEMENTS;
                        }
                        else
                        {
                            cardType = CardType.DEFENSE_BONUS;
                        }
                    }
                }
            }
            else
            {
                // Special cards are tested in this order: STEAL_CARD, then KILL_THE_GENERAL, then
                // FORCED_ALIANCE, each 25 wide, with SABOTAGE taking what remains.
                if (cardChance < STEAL_CARD_CHANCE)
                {
                    cardType = CardType.STEAL_CARD;
                }
                else
                {
                    cardChance -= STEAL_CARD_CHANCE;
                    if (cardChance < KILL_THE_GENERAL_CHANCE)
                    {
                        cardType = CardType.KILL_THE_GENERAL;
                    }
                    else
                    {
                        cardChance -= KILL_THE_GENERAL_CHANCE;
                        if (cardChance < FORCED_ALIANCE_CHANCE)
                        {
                            cardType = CardType.FORCED_ALIANCE;
                        }
                        else
                        {
                            cardType = CardType.SABOTAGE;
                        }
                    }
                }
            }
        }

        // Post-increment gives this card the current counter value and moves the counter on for
        // the next card.
        return new Card(nextCardId++, cardType);
    }

    public Card PickCard(CardType cardType)
    {
        return new Card(nextCardId++, cardType);
    }
}
