/*
 * Holds the draw pile as a list of CardData resources loaded from a folder when the node is ready,
 * then shuffled. DrawCards takes cards from the front of the list; when the pile holds fewer than
 * requested, it first appends whatever PlayerCardManager returns from the graveyard and reshuffles
 * the whole pile.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using static Godot.GD;

public partial class Deck : Node2D
{
	/// <summary>
	/// The exported value is replaced in _Ready by a lookup at the fixed path
	/// "Game/PlayerCardManager".
	/// </summary>
	[Export]
	private PlayerCardManager _playerCardManager;
	
	private List<CardData> _cardsDeck = new List<CardData>();
	private Random _random = new Random();
	
	private GameAudioHandler gameAudioHandler;
	
	/// <summary>
	/// Property to access the cards in the deck.
	/// </summary>
	public List<CardData> Cards => _cardsDeck;

	
	
	public override void _Ready()
	{
		gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");
		
		_playerCardManager = GetTree().Root.GetNode<PlayerCardManager>("Game/PlayerCardManager");
		InitializeDeck();
		Shuffle();
	}
	

	private void InitializeDeck()
	{
		// Get the directory for player cards (CardData.tres)
		using var dir = DirAccess.Open("res://assets/Cards/PlayerCardResources/");
		if (dir == null)
		{
			Godot.GD.PushError("Failed to open card directory.");
			return;
		}

		// Initialize the deck with the player card data in the directory
		_cardsDeck.Clear();
		dir.ListDirBegin();
		string fileName;
				// GetNext returns an empty string once no entries remain, which ends the loop.
				while ((fileName = dir.GetNext()) != "")
				{
					var resource = Godot.GD.Load("res://assets/Cards/PlayerCardResources/" + fileName);
					if (resource is CardData cardData)
					{
						_cardsDeck.Add(cardData);
					}
					else
					{
						Godot.GD.PrintErr($"Resource at {fileName} is not of type CardData.");
					}
				}
				dir.ListDirEnd();
	}

	/// <summary>
	/// Shuffle the deck using the Fisher-Yates algorithm.
	/// </summary>
	public void Shuffle()
	{
		for(int i = 0; i < _cardsDeck.Count; ++i) {
			// Next excludes its upper bound, so j runs from i to the last index. With 3 cards,
			// position 0 swaps with any of 0 to 2 and position 2 only with itself.
			var j = _random.Next(i, _cardsDeck.Count);
			(_cardsDeck[i], _cardsDeck[j]) = (_cardsDeck[j], _cardsDeck[i]);
			// Runs inside the loop, so the sound plays once per card position.
			gameAudioHandler.PlaySFX("shuffle");
		}
	}


	
	public List<CardData> DrawCards(int count)
	{
		// Recycled cards join the cards still in the pile and all of them are shuffled together.
		if (_cardsDeck.Count < count) {
			GD.Print("Deck is too small, trying to recycle graveyard into deck.");
			if (_playerCardManager == null) {
				GD.PrintErr("PlayerCardManager not found'");


			}

            var graveyardCards = _playerCardManager.RecycleGraveyardIntoDeck();
            GD.Print("Graveyard have " + graveyardCards.Count + " cards to recycle.");

            if (graveyardCards.Count > 0) {
               

                _cardsDeck.AddRange(graveyardCards);
                Shuffle();
                GD.Print($"Graveyard recycled: {graveyardCards.Count} cards added to deck.");
            }
            else {
                GD.Print("Graveyard is empty, cannot recycle.");
            }
        }

        var cards = new List<CardData>();

        // Stops early when the pile runs out, so the result can be shorter than count. Asking for
        // 5 with 2 left and an empty graveyard returns 2 cards.
        for (int i = 0; i < count && _cardsDeck.Count > 0; i++) {
			cards.Add(_cardsDeck[0]);
			_cardsDeck.RemoveAt(0);
			gameAudioHandler.PlaySFX("drawcard");
		}

		GD.Print("Cards left in deck: " + _cardsDeck.Count);
		return cards;
    }

	

	public override string ToString()
	{
		return string.Join(", ", _cardsDeck.ConvertAll(card => $"{card.CardName} [{card.CardElement}]"));
	}
	public int CardsRemaining => _cardsDeck.Count;
}
