/*
 * Acts as one drop slot in the row of played cards, holding cards as child nodes. A card dragged
 * from the hand is inserted where its drop point falls among the current children, then
 * PlayerCardManager RPCs replay the move, refresh the cards and sync the sequence on every peer
 * before the turn advances. Other peers rebuild or remove cards here through the SetCardInSequence
 * and RemoveCardFromSequence RPCs, which match cards by CardName. ClearSequence moves every
 * non-boss card to the graveyard node and frees boss cards.
 */
using Godot;
using System;
using System.Linq;
using static PlayerCardManager;

public partial class CardSequenceHBox : HBoxContainer
{
	// Reference to the PlayerCardManager node for managing card-related logic
	private PlayerCardManager _playerCardManager;
	private GameAudioHandler gameAudioHandler;

	/// <summary>
	/// Reassigned in each box's _Ready, so with several boxes under CardSequenceControl this points
	/// at whichever was readied last.
	/// </summary>
	public static CardSequenceHBox Instance { get; private set; }
	
	public override void _Ready()
	{
	
		Instance = this;
		_playerCardManager = GetTree().Root.GetNode<PlayerCardManager>("Game/PlayerCardManager");
		gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");
	 }

	/// <summary>
	/// Accepts any dictionary carrying a "card" key; whose turn it is is not checked here, so a
	/// drop can be shown as allowed and then ignored in _DropData.
	/// </summary>
	public override bool _CanDropData(Vector2 position, Variant data)
	{
		var dataDict = data.As<Godot.Collections.Dictionary>();
		return dataDict != null && dataDict.ContainsKey("card");
	}

	public override void _DropData(Vector2 position, Variant data)
	{	
		if (!_playerCardManager.GetPlayerIsTurn(Multiplayer.GetUniqueId())) return;

		var dataDict = data.As<Godot.Collections.Dictionary>();
		if (dataDict == null || !dataDict.ContainsKey("card")) return;

		var card = (CardHandler)dataDict["card"];
		// Position of this box among the CardSequenceHBox siblings, sent to peers so they can find
		// the same box; it is -1 if this box is not a direct child there.
		int toSequenceIndex = _playerCardManager.CardSequenceControl
			.GetChildren().OfType<CardSequenceHBox>().ToList().IndexOf(this);
		// Must be read before the card leaves its parent, because IndexOf returns -1 once it is no
		// longer in CardsContainer.
		int fromHandIndex = _playerCardManager.CardsContainer
			.GetChildren().OfType<CardHandler>().ToList().IndexOf(card);
		card.GetParent()?.RemoveChild(card);

		// Counts the leading children whose horizontal center lies at or left of the drop point.
		// For children centered at 50 and 160, a drop at X 120 passes only the first, so the card
		// goes in at index 1.
		int insertIndex = GetChildren().OfType<Control>()
				.Select(child => child.Position.X + child.Size.X / 2)
				.TakeWhile(centerX => position.X >= centerX)
				.Count();		



        AddChild(card);
        MoveChild(card, insertIndex);
        card.Position = Vector2.Zero;
        _playerCardManager.Rpc("RequestMoveCard", fromHandIndex, toSequenceIndex, insertIndex);
        _playerCardManager.Rpc("ShowAllCards");

        // Get all card data from the sequence
        CardData[] droppedCards = GetAllDroppedCards();

    
        // Set the card sequence for game state for each player
		_playerCardManager.SetCardsInSequenceFromHBox(GetPath());
        // The local call updates this peer's state and the RPC sends the same node path to the
        // other peers.
        _playerCardManager.Rpc("SetCardsInSequenceFromHBox", GetPath());
        card.OnDragDropped();
		gameAudioHandler.PlaySFX("flipcard");
		_playerCardManager.NextPlayerTurn();
	}

	/// <summary>
	/// Clear the sequence and move all cards to the graveyard
	/// </summary>
	public void ClearSequence()
	{
		// If this is null the graveyard branch below has nowhere to put the cards.
		var cardGraveyard = _playerCardManager.GraveyardNode;
		if (cardGraveyard != null)
		{
			GD.Print("✅ Graveyard gefunden: " + cardGraveyard.Name);
		}
		else
		{
			GD.PrintErr("❌ Graveyard NICHT gefunden! Überprüfe den Pfad: 'Game/Graveyard'");
		}

		// Move all cards in the sequence to the graveyard
		foreach (var child in GetChildren())
		{
			if (child is CardHandler graveyardCard)
			{
				if (graveyardCard.CardData.CardType == CardType.BOSS)
				{
					// Boss cards are removed from the sequence without going to the graveyard
					RemoveChild(graveyardCard);
					graveyardCard.QueueFree();
					continue;
				}
				// Gives the graveyard copy the plain card name, the same CardName that
				// SetCardInSequence later passes to DeleteCardFromGraveyard.
				graveyardCard.Name = graveyardCard.CardData.CardName;
				RemoveChild(graveyardCard);
				cardGraveyard.AddChild(graveyardCard);
				graveyardCard.Position = Vector2.Zero;
			}
		}
		_playerCardManager.Rpc("ShowAllCards");
		// Clear the card sequence
		_playerCardManager.SetCardsInSequence(Array.Empty<CardHandler>());
	}
public void PlaceBossCardInSequence()
		{
			// Dynamischer Pfad zur Szene (!)
			string path = "res://scenes/Card.tscn";

			// Szene laden
			PackedScene scene = GD.Load<PackedScene>(path);

			// Instanzieren
			Node bossCardNode = scene.Instantiate();

			// Neuer Parent (!)
			var newParent = GetNode("Pfad/zur/CardSequenceHBox") as HBoxContainer;

			// Neuer Index (!)
			var rng = new RandomNumberGenerator();
			rng.Randomize();

			int newIndex = rng.RandiRange(0,newParent.GetChildCount());

			newParent.AddChild(bossCardNode);

			newParent.MoveChild(bossCardNode, newIndex);
		}




	/// <summary>
	/// Return the data of all cards in the sequence
	/// </summary>
	/// <returns>An array of card data</returns>
	public CardData[] GetCardDataSequence()
	{
		// Same contents as GetAllDroppedCards, in child order, without logging.
		return GetChildren().OfType<CardHandler>().Select(card => card.CardData).ToArray();
	}

	/// <summary>
	/// Get the data of all dropped cards in the sequence
	/// </summary>
	/// <returns>An array of dropped card data</returns>
	public CardData[] GetAllDroppedCards()
	{
		var cards = new System.Collections.Generic.List<CardData>();
		GD.Print($"GetAllDroppedCards: child count = {GetChildCount()}");
		foreach (var child in GetChildren())
		{
			if (child is CardHandler card)
			{
				cards.Add(card.CardData);
			}
		}
		GD.Print($"Collected cards: {cards.Count}");
		return cards.ToArray();
	}

	/// <summary>
	/// Any peer may call this to recreate a card on its own copy of the sequence.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void SetCardInSequence(Godot.Collections.Dictionary cardDataDict, int index, bool isInGraveyard, bool isInDeck)
	{
		var cardScene = GD.Load<PackedScene>("res://assets/Cards/CardTemplateScene/CardTemplate.tscn");
		CardData cardData = CardData.FromDictionary(cardDataDict);
		// Index equal to the child count is allowed and appends; with 3 children, 0 to 3 are
		// valid.
		if (index < 0 || index > GetChildCount())
		{
			GD.PrintErr($"[SetCardInSequence] Index {index} is out of bounds (Children: {GetChildCount()})");
			return;
		}

		var card = cardScene.Instantiate() as CardHandler;
		if (card == null)
		{
			GD.PrintErr("[SetCardInSequence] Failed to instantiate CardHandler from scene.");
			return;
		}
		card.InitializeCard(cardData);
		card.Name = cardData.CardName;

		AddChild(card);
		MoveChild(card, index);
		card.Position = Vector2.Zero;
		// The flags say where the card was taken from, so that copy is deleted by name; if both
		// are true it is deleted from both places.
		if (isInGraveyard)
		{
			var playerCardManager = GetTree().Root.GetNodeOrNull<PlayerCardManager>("Game/PlayerCardManager");	
			if (playerCardManager == null)
			{
				GD.PrintErr("[SetCardInSequence] PlayerCardManager is null. Cannot delete card from graveyard.");
			}
			else
			{
				GD.Print($"[SetCardInSequence] Deleting card '{cardData.CardName}' from graveyard.");
				playerCardManager.DeleteCardFromGraveyard(cardData.CardName);
			}
			
			GD.Print($"[SetCardInSequence] Inserted card '{cardData.CardName}' at index {index}");
		}
		if (isInDeck)
		{
			var playerCardManager = GetTree().Root.GetNodeOrNull<PlayerCardManager>("Game/PlayerCardManager");	
			if (playerCardManager == null)
			{
				GD.PrintErr("[SetCardInSequence] PlayerCardManager is null. Cannot delete card from deck.");
			}
			else
			{
				GD.Print($"[SetCardInSequence] Deleting card '{cardData.CardName}' from deck.");
				playerCardManager.DeleteCardFromDeck(cardData.CardName);
			}
			
			GD.Print($"[SetCardInSequence] Inserted card '{cardData.CardName}' at index {index}");
		}
		
		

	}

	

		/// <summary>
		/// Only the first card with a matching CardName is removed, so with duplicate names one
		/// call takes out one card.
		/// </summary>
		[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
		public void RemoveCardFromSequence(string cardName, bool moveToGraveyard)
		{
			var cardToRemove = GetChildren()
				.OfType<CardHandler>()
				.FirstOrDefault(card => card.CardData.CardName == cardName);

			if (cardToRemove != null)
			{
				GD.Print($"Removing card '{cardName}' from sequence.");
				RemoveChild(cardToRemove); // Out of the sequence at once, so later indices and names in this frame skip it
				cardToRemove.QueueFree(); // Schedule for deletion
				if (moveToGraveyard)
				{
					// Move the card to the graveyard
					var playerCardManager = GetTree().Root.GetNodeOrNull<PlayerCardManager>("Game/PlayerCardManager");
					if (playerCardManager == null)
					{
						GD.PrintErr("[RemoveCardFromSequence] PlayerCardManager is null. Cannot move card to graveyard.");
						return;
					}
					GD.Print($"Moving card '{cardName}' to graveyard.");
					// QueueFree only frees at the end of the frame, so CardData can still be read
					// here.
					playerCardManager.SetToGraveyard(cardToRemove.CardData);
				}
			}
			else
			{
				GD.PrintErr($"Card '{cardName}' not found in sequence.");
			}
		}
									
	
}
