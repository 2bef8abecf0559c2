/*
 * Card pairing a numeric id with a CardType, both set once by the constructor and then read-only.
 */
using UnityEngine;

public class Card
{
	/* PROPERTIES */
	private int cardId;
	private CardType cardType;
	
	public Card(int cardId, CardType cardType)
	{
		this.cardId = cardId;
		this.cardType = cardType;
	} // func
	
	public int CardId
	{
		get { return this.cardId; }	
	} // property cardId
				
	public CardType CardType
	{
		get { return this.cardType;	}	
	} // property cardType	
}
