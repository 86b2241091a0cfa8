/*
 * Resolves the player's queued cards and then clears the queue. Each card is marked as played in
 * order, then a 0.2 second pause runs per card for the move to the discard pile. After that, every
 * card is added to the graveyard and the sequence is reset to empty. CardsResolved is emitted at
 * the end, and also when there is nothing to resolve, so listeners always get the signal.
 */
using Godot;
using System;
using System.Threading.Tasks;

public partial class CardResolver : Node
{
	[Signal] public delegate void CardsResolvedEventHandler();

	private GameManager _gameManager;
	private PlayerCardManager _playerCardManager;
	private Boss _boss;

	public override void _Ready()
	{
		// Retrieve references from the scene tree
		_gameManager = GetNode<GameManager>("/root/Game/GameManager");
		_playerCardManager = GetNode<PlayerCardManager>("/root/Game/PlayerCardManager");
		_boss = GetNode<Boss>("/root/Game/Boss");
	}

	public async Task ResolveCardSequence()
	{
		GD.Print("Entering ResolveCardSequence ", _playerCardManager);
		if (_playerCardManager.CardSequence == null || _playerCardManager.CardSequence.Length == 0)
		{
			GD.Print("No cards to resolve!");
			// Emitted here too, so whoever awaits resolution is never left waiting.
			EmitSignal(SignalName.CardsResolved); // Emit signal even if no cards
			return;
		}

		// This local keeps the cards after the property is reset to empty below.
		CardData[] cardSequence = _playerCardManager.CardSequence;
		
		GD.Print($"Before Loop");
		foreach (var card in cardSequence)
		{
			GD.Print($"Entering for loop for card {card.CardName}");
			// Awaited one at a time, so cards resolve strictly in queue order.
			await ResolveCard(card);
		}

		// animate cards moving to graveyard
		await MoveCardsToGraveyard(cardSequence);

		// move cards to graveyard
		foreach (var card in cardSequence)
		{
			_playerCardManager.Graveyard.Add(card);
			GD.Print("Card " + card.CardName + " moved to Graveyard.");
		}

		// After this reset, the next call takes the early-return path unless new cards are queued.
		_playerCardManager.CardSequence = Array.Empty<CardData>();

		// Emit signal after resolution, so GameManager knows to allow next selection
		EmitSignal(SignalName.CardsResolved);
	}

	private async Task ResolveCard(CardData card)
	{
		if (card == null) return;

		GD.Print("Resolving card: " + card.CardName);

		card.IsPlayed = true;
	}

	private async Task MoveCardsToGraveyard(CardData[] cards)
	{
		foreach (var card in cards)
		{
			GD.Print("Moving card " + card.CardName + " to graveyard");
			// Suspends until the scene-tree timer fires its timeout signal.
			await ToSignal(GetTree().CreateTimer(0.2f), "timeout");
		}
	}
}
