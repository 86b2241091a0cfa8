/*
 * Holds the shared state an effect reads while a card sequence resolves: the ordered sequence,
 * players, element pool, piles, boss and flags. Neighbour lookups find a card by equality in
 * SequenceCards and read the entries around it. Insertions and removals go to the CardSequenceHBox
 * singleton, first locally and then by RPC.
 */
using System.Collections.Generic;
using Godot;

public partial class EffectContext : Resource
{

    // Card data for each card in sequence
    public List<CardData> SequenceCards { get; set; } = new List<CardData>();
    // Current card being evaluated
    public CardData SourceCard { get; set; }
    public CardData SelfCard { get; set; }
    // Index of the card in the sequence
    public int SequenceIndex { get; set; }
	// Players in the game

    public List<Player> Players { get; set; } = new List<Player>();

	// Element pool (mana)
	public Dictionary<string, int> ElementPool { get; set; } = new Dictionary<string, int>(); 

	// Card pile (used for drawing cards)
	public List<CardData> DrawPile { get; set; } = new List<CardData>();

	// Discard pile (used for discarding cards)
	public List<CardData> DiscardPile { get; set; } = new List<CardData>();
	public System.Random RNG { get; set; } = new System.Random(); // Random number generator for effect probabilities

    public GameState.GameStates GameState { get; set; } // Current game state
    public bool WasAnyCardDestroyed { get; set; }
    public bool IsBossBelowHalfHP { get; set; }
	public Boss BossData{get;set;}

	public CardData GetLeftCard(CardData card)
	{
		// Yields null when the card is first or not found (index -1); at index 2 it returns the
		// card at index 1.
		return GetOwnSequenceIndex(card) > 0 ? SequenceCards[GetOwnSequenceIndex(card) - 1] : null;
	}
	public CardData GetRightCard(CardData card)
	{
		// Yields null for the last card; with three cards and index 1 it returns the card at index
		// 2.
		return GetOwnSequenceIndex(card) + 1 < SequenceCards.Count ? SequenceCards[GetOwnSequenceIndex(card) + 1] : null;
	}

	public int GetSequenceIndex(CardData card)
	{
		GD.Print("[EffectContext] Finding index for card: " + card.CardName);
		// Matches by Equals, so if a card appears twice the first equal entry wins; -1 when none
		// matches.
		return SequenceCards.FindIndex(data => card.Equals(data));
	}

	public int GetOwnSequenceIndex(CardData card)
	{
		GD.Print("[EffectContext] Getting own sequence index for card: " + card);
		return GetSequenceIndex(card);
	}

	public List<CardData> GetCardsRight(CardData card)
	{
		// Takes every card after the given one: with four cards and index 1 this is GetRange(2,
		// 2).
		return SequenceCards.GetRange(GetOwnSequenceIndex(card) + 1, SequenceCards.Count - GetOwnSequenceIndex(card) - 1);
	}

	public List<CardData> GetCardsLeft(CardData card)
	{
		return SequenceCards.GetRange(0, GetOwnSequenceIndex(card));
	}

	public void SetCardIntoSequence(int index, Godot.Collections.Dictionary card, bool isInGraveyard, bool isInDeck)
	{
		if (index < 0 || index > SequenceCards.Count)
		{
			GD.PrintErr("[EffectContext] Invalid index for setting card into sequence: " + index);
			return;
		}
		// SequenceCards itself is not changed here; the card is placed only through the HBox.
		var cardSequenceHBox = CardSequenceHBox.Instance;
		if (cardSequenceHBox != null)
		{
			cardSequenceHBox.SetCardInSequence(card, index, isInGraveyard, isInDeck);
			cardSequenceHBox.Rpc(nameof(CardSequenceHBox.SetCardInSequence), card, index, isInGraveyard, isInDeck);
		}
		else
		{
			GD.PrintErr("[EffectContext] CardSequenceHBox.Instance is null. Cannot set card into sequence.");
		}
	}

	public void RemoveCardFromSequence(int index, CardData card, bool moveToGraveyard)
	{
		if (index >= 0 && index < SequenceCards.Count)
		{
			// The local list is updated before the HBox, which identifies the card by name rather
			// than index.
			SequenceCards.RemoveAt(index);
			var cardSequenceHBox = CardSequenceHBox.Instance;
			if (cardSequenceHBox != null)
			{
				cardSequenceHBox.RemoveCardFromSequence(card.CardName, moveToGraveyard);
				cardSequenceHBox.Rpc(nameof(CardSequenceHBox.RemoveCardFromSequence), card.CardName, moveToGraveyard);
			}
		}
		else
		{
			GD.PrintErr("[EffectContext] Card not found in sequence: " + card.CardName);
		}
	}

	public void AddElementsToPool(string element, int amount)
	{
		var gameManager = GameManager.Instance;
		if (gameManager == null)
		{
			GD.PrintErr("[EffectContext] GameManager instance is null. Cannot add elements to pool.");
			return;
		}

		switch (element)
		{
			case "Air":
				// The key must already exist in ElementPool or += throws KeyNotFoundException;
				// "Fire" with 3 turns a FIRE entry of 2 into 5.
				ElementPool[ElementType.AIR.ToString()] += amount;
				break;
			case "Fire":
				ElementPool[ElementType.FIRE.ToString()] += amount;
				break;
			case "Earth":
				ElementPool[ElementType.EARTH.ToString()] += amount;
				break;
			case "Water":
				ElementPool[ElementType.WATER.ToString()] += amount;
				break;
			default:
				GD.PrintErr("[EffectContext] Unknown element type: " + element);
				break;
		}	
	}
}
