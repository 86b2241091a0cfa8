using System.Linq;
using System.Threading.Tasks;
using Godot;
using System;

public partial class PlayerCardManager : Node
{
    public static PlayerCardManager Instance { get; private set; }
    private System.Collections.Generic.List<CardData> _hand = new();

    [Export]
    public CardData[] CardSequence;

    [Export]
    public CardData[] RandomCards = new CardData[3];

    [Export]
    public PackedScene CardTemplate;

    [Export]
    public HBoxContainer CardsContainer;

    [Export]
    public Control CardSequenceControl;

    [Export]
    public GameManager GameManager;

    [Export]
    public Panel SequencePanel;

    [Export]
    public CardSequenceHBox CardSequenceHBox;

    [Export]
    public Node2D GraveyardNode;

    [Export]
    public Deck Deck;

    public bool IsDeckEmpty()
    {
        return this.Deck.CardsRemaining == 0;
    }

    public System.Collections.Generic.List<CardData> Graveyard = new();

    public System.Collections.Generic.List<CardData> RecycleGraveyardIntoDeck()
    {
        if (Graveyard.Count == 0)
        {
            GD.Print("Graveyard is empty, nothing to recycle.");
            return new System.Collections.Generic.List<CardData>(); // Return an empty list if the graveyard is empty
        }

        System.Collections.Generic.List<CardData> graveyardCopy = GraveyardNode.GetChildren().OfType<CardHandler>().Select(cardHandler => cardHandler.CardData).ToList();
        Graveyard.Clear();
        GD.Print("Graveyard cleared after recycling. Size: " + graveyardCopy.Count); 

        ClearGraveyardNetwork();

        Rpc(nameof(ClearGraveyardNetwork));

        return graveyardCopy;
    }


	[Rpc(MultiplayerApi.RpcMode.Authority)]
    
    public void SyncCards(Godot.Collections.Array<Godot.Collections.Dictionary> cardDicts)
    {
        _hand = cardDicts.Select(CardData.FromDictionary).ToList();
        DisplayHand();
    }

    [Rpc(MultiplayerApi.RpcMode.Authority)]
    public void AddCard(CardData card)
    {
        _hand.Add(card);
        DisplayHand();
    }

    // Displays the cards
    private void DisplayHand()
    {
        // Clear current cards in container
		CardsContainer.GetChildren(false).ToList().ForEach(n => n.QueueFree());
		for (var i = 0; i < _hand.Count; i++)
		{
			GD.Print("CardTemplate: " + CardTemplate?.ToString() + " CardName: " + _hand[i].CardName);
			var cardInstance = CardTemplate.Instantiate() as CardHandler;

			if (cardInstance != null)
			{
                // Generate a base name
                var baseName = "Card_" + _hand[i].CardName;
                var uniqueName = baseName;

                // Ensure the name is unique within the siblings (children of CardsContainer)
                int suffix = 1;
                while (CardsContainer.GetChildren(false).Any(child => child.Name == uniqueName))
                {
                    uniqueName = $"{baseName}_{suffix++}";
                }

                // Assign the unique name to the cardInstance
                cardInstance.Name = uniqueName;
				cardInstance.InitializeCard(_hand[i]); // Pass card data
				CardsContainer.AddChild(cardInstance);
				cardInstance.FlipCard();
			}
		}
    }

    private void DisplayRandomCards()
    {
        // Clear the CardsContainer before instantiating random cards
        CardsContainer.GetChildren().ToList().ForEach(n => n.QueueFree());
        for (var i = 0; i < RandomCards.Length; i++)
        {
            var cardInstance = CardTemplate.Instantiate() as CardHandler;

            if (cardInstance != null)
            {
                // Create a base name and add a unique identifier to ensure it's unique
                var baseName = "Card_" + RandomCards[i].CardName;
                var uniqueName = $"{baseName}_{Guid.NewGuid()}";

                // Assign the unique name to the card instance
                cardInstance.Name = uniqueName;

                // Initialize the card with the random data
                cardInstance.InitializeCard(RandomCards[i]);

                // Add it to the CardsContainer
                CardsContainer.AddChild(cardInstance);
            }
        }
    }

    public void ToggleCardsVisibility(bool isVisible)
    {
        if (CardsContainer is CanvasItem canvasItem)
        {
            canvasItem.Visible = isVisible;
        }
        else
        {
            GD.PrintErr("CardsContainer is not a CanvasItem.");
        }
    }


	public bool GetPlayerIsTurn(int peerId)
	{
        return this.GameManager.Players[peerId].PlayerStateResource.CurrentState == PlayerState.State.IsMyTurn;
		
	}

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void SetNextPlayerTurn()
    {
        this.GameManager.SetPlayerTurn();
    }



	public void HideOtherCards(NodePath draggedCardPath)
	{
		var draggedCard = GetNodeOrNull<Control>(draggedCardPath);
		if (draggedCard != null)
		{
			// Hide all cards except the dragged card
			foreach (var card in CardsContainer.GetChildren(false).OfType<CardHandler>().Where(card => card != draggedCard))
			{
				card.Visible = false;
			}
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void ShowAllCards()
	{
		foreach (var card in CardsContainer.GetChildren(false).OfType<CardHandler>())
		{
			card.Visible = true;
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void RequestMoveCard(int cardIndex, int slotIndex, int insertIndex)
	{
		var card = CardsContainer.GetChild<CardHandler>(cardIndex);

		var slot = SequencePanel.GetChild<CardSequenceHBox>(slotIndex);
		if (card != null && slot != null)
		{
			// Remove card from container and add to slot
			card.GetParent().RemoveChild(card);
			slot.AddChild(card);

			// Place at end or specific index
			slot.MoveChild(card, insertIndex);        // e.g., -1 for end

			// Set position within slot
			card.Position = Vector2.Zero;
		}
		else
		{
			GD.PrintErr($"RequestMoveCard: Could not find card ({cardIndex}) or slot ({slotIndex})!");
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	public void SetCardsInSequence(CardHandler[] cards)
	{

        CardSequence = cards
            .Select(card => card.CardData)
            .ToArray();
	}

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	public void SetCardsInSequenceFromHBox(NodePath hBoxPath)
	{
		if (!HasNode(hBoxPath))
		{
			GD.PrintErr($"SetCardsInSequence: Path not found: {hBoxPath}");
			return;
		}

		var hbox = GetNode<CardSequenceHBox>(hBoxPath);
        CardSequence = hbox.GetCardDataSequence();
        foreach (var card in CardSequence) card.Player ??= GameManager.Players.Values.FirstOrDefault(p => p.CurrentPlayerState == PlayerState.State.IsMyTurn);

	}



    public int GetCountOfCardsInSequence()
    {
        // Get the count of cards in CardSequence if it is not null (when they are randomly set)
        if (CardSequence == null)
        {
            GD.PrintErr("CardSequence is null.");
            return 0;
        }
        return CardSequence.Length;
    }
	public void HideCardsForPlayer()
	{
		if (CardsContainer is CanvasItem canvasItem)
		{
			canvasItem.Visible = false;
		}
		else
		{
			GD.PrintErr("CardsContainer is not a CanvasItem.");
		}
	}

	public void ShowCardsForPlayer()
	{
		if (CardsContainer is CanvasItem canvasItem)
		{
			canvasItem.Visible = true;
		}
		else
		{
			GD.PrintErr("CardsContainer is not a CanvasItem.");
		}
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
	public void RemoveAllHandCards()
	{
		// Remove all cards in the hand for a player at the end of each round
		CardsContainer.GetChildren(false).ToList().ForEach(n => n.QueueFree()); // Clear the CardsContainer

		// Remove all cards from the hand list
		_hand.Clear();
	}

	public void RemoveAllCardSequences()
	{
		// Call the method to clear the card sequence
		CardSequenceHBox.ClearSequence();
	}

	public async Task ResolveCardsInSequence()
    {
        // Resolve the cards in the current sequence
        for (int i = 0; i < CardSequence.Length; i++)
        {
            GD.Print("Card " + i + ": " + CardSequence[i].CardName);
        }

        for (int i = 0; i < CardSequence.Length; i++)
        {
            CardData card = CardSequence[i];
            GD.Print("Resolving card: " + card.CardName);

             var allPlayers = GameManager.Players.Values.ToList();

            GD.Print("All players: " + string.Join(", ", allPlayers.Select(p => p.PlayerName)));
            switch (card.CardElement)
            {
                case ElementType.AIR:
                    GameManager.AddToAirPool(1);
                    break;
                case ElementType.FIRE:
                    GameManager.AddToFirePool(1);
                    break;
                case ElementType.EARTH:
                    GameManager.AddToEarthPool(1);
                    break;

                case ElementType.WATER:
                    GameManager.AddToWaterPool(1);
                    break;

            }
            var context = new EffectContext
            {
                SourceCard = card,
                SequenceIndex = i,
                SequenceCards = CardSequence.ToList(),
                Players = GameManager.Players.Values.ToList(),
                GameState = TurnManager.Instance._currentState,
                DrawPile = Deck.Cards,
                DiscardPile = GraveyardNode.GetChildren(false).OfType<CardHandler>().Select(cardHandler => cardHandler.CardData).ToList(),
                RNG = new Random(),
                IsBossBelowHalfHP = GameManager.Boss.CurrentHealth < GameManager.Boss.MaxHealth / 2,
                BossData = GameManager.Boss,
                ElementPool = new() {
                    { ElementType.AIR.ToString(), GameManager.airElementNumber },
                    { ElementType.FIRE.ToString(), GameManager.fireElementNumber },
                    { ElementType.WATER.ToString(), GameManager.waterElementNumber },
                    { ElementType.EARTH.ToString(), GameManager.earthElementNumber }
                }
            };

            foreach (var entry in context.ElementPool)
            {
                GD.Print("[PCM] This is current " + entry.Key + " pool: " + entry.Value);
                
                switch (entry.Key)
                {
                    case "AIR":
                        GameManager.SetToAirPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToAirPool), entry.Value);
                        break;
                    case "FIRE":
                        GameManager.SetToFirePool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToFirePool), entry.Value);
                        break;
                    case "EARTH":
                        GameManager.SetToEarthPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToEarthPool), entry.Value);
                        break;
                    case "WATER":
                        GameManager.SetToWaterPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToWaterPool), entry.Value);
                        break;
                }
            }

            GameManager.SyncElementPools(); // Sync element pools with GameManager
            GameManager.Rpc(nameof(GameManager.SyncElementPools)); // Ensure all clients are synced with the element pools


            // Apply each effect of the card
            foreach (var effect in card.Effects)
            {
                // NOTE: The apply function executes one card, with all its effects
                effect.Apply(context);

                foreach (var handCard in CardsContainer.GetChildren(false).OfType<CardHandler>())
                {
                    if (handCard != null && !handCard.IsQueuedForDeletion())
                    {
                        GD.Print("Card in container: " + handCard.CardData.CardName);
                    }
                }

                // find the cardhandler that is equal to the card data
                var cardHandler = CardSequenceHBox.GetChildren(false).OfType<CardHandler>()
                    .FirstOrDefault(c => c.CardData.CardName == card.CardName);

                // Make sure the cardhandler exists and is not queued for deletion
                if (cardHandler != null && !cardHandler.IsQueuedForDeletion())
                {
                    // Pop the card in the sequence
                    cardHandler.PopCard();

                    // Call the Rpc method to pop the card on all clients
                    cardHandler.Rpc(nameof(cardHandler.PopCard));

                    // Wait one second before continuing
                    await ToSignal(GetTree().CreateTimer(1.0, true, false, false), "timeout");
                }
                else
                {
                    GD.PrintErr("CardHandler for " + card.CardName + " not found or is queued for deletion.");
                }

            }

            // An effect that emptied the pool leaves no keys; those pools are written back as 0
            foreach (var element in new[] { ElementType.AIR, ElementType.FIRE, ElementType.EARTH, ElementType.WATER })
                context.ElementPool.TryAdd(element.ToString(), 0);

            foreach (var entry in context.ElementPool)
            {
                GD.Print("[PCM] This is current " + entry.Key + " pool: " + entry.Value);
                
                switch (entry.Key)
                {
                    case "AIR":
                        GameManager.SetToAirPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToAirPool), entry.Value);
                        break;
                    case "FIRE":
                        GameManager.SetToFirePool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToFirePool), entry.Value);
                        break;
                    case "EARTH":
                        GameManager.SetToEarthPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToEarthPool), entry.Value);
                        break;
                    case "WATER":
                        GameManager.SetToWaterPool(entry.Value);
                        GameManager.Rpc(nameof(GameManager.SetToWaterPool), entry.Value);
                        break;
                }
            }

            GD.Print("HAHAHHAHAHAHHAHAHAHAHHAHAHAHAHHAHAHAH");
            GameManager.SyncElementPools(); // Sync element pools with GameManager
            GameManager.Rpc(nameof(GameManager.SyncElementPools)); // Ensure all clients are synced with the element pools

            CardSequence = context.SequenceCards.ToArray();
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    public void SendCardsToGraveyardExceptNetwork(NodePath playedCardPath)
    {


        var playedCard = GetNode<CardHandler>(playedCardPath);
        if (playedCard == null)
        {
            return; 
        }


        foreach (var child in CardsContainer.GetChildren(false).OfType<CardHandler>())
        {
            if (child.CardData.CardType == CardType.BOSS)
            {
                // Skip the boss card
                continue;
            }
            if (child == playedCard)
            {
                continue; // Skip the played card
            }
            
            // Create a new instance of the child node (shallow copy)
			var childCopy = CardTemplate.Instantiate() as CardHandler;
            if (childCopy != null)
            {
                childCopy.Name = child.CardData.CardName; // Keep the same name
                childCopy.InitializeCard(child.CardData); // Pass card data
                childCopy.Position = Vector2.Zero;

                Graveyard.Add(child.CardData);

                // Add the shallow copy to the graveyard
                GraveyardNode.AddChild(childCopy);
            }
        }

        RemoveAllHandCards(); // Clear the hand after sending the played card
    }


    // sent to graveyard just after the played card is in the card sequence
    [Rpc(MultiplayerApi.RpcMode.AnyPeer, CallLocal = true)]
    public void SendPlayedCardToGraveyardNetwork(NodePath playedCardPath)
    {
        var playedCard = GetNode<CardHandler>(playedCardPath);

        foreach (var child in CardsContainer.GetChildren(false).OfType<CardHandler>())
        {
            if (child.CardData.CardType == CardType.BOSS)
            {
                // Skip the boss card
                continue;
            }
            if (child == playedCard)
            {
                continue; // Skip the played card
            }
            
            // Create a new instance of the child node (shallow copy)
			var childCopy = CardTemplate.Instantiate() as CardHandler;
            if (childCopy != null)
            {
                childCopy.Name = child.CardData.CardName; // Keep the same name
                childCopy.InitializeCard(child.CardData); // Pass card data
                childCopy.Position = Vector2.Zero;

                Graveyard.Add(child.CardData);

                // Add the shallow copy to the graveyard
                GraveyardNode.AddChild(childCopy);
            }
        }

        RemoveAllHandCards(); // Clear the hand after sending the played card
    }


    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void ClearGraveyardNetwork()
    {
        foreach (var child in GraveyardNode.GetChildren(false).OfType<CardHandler>())
        {
            child.QueueFree();
        }
        Graveyard.Clear();
        GD.Print("Graveyard cleared.");
    }

[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void DeleteCardFromGraveyard(string cardName)
    {
        var cardToDelete = GraveyardNode.GetChildren(false)
            .OfType<CardHandler>()
            .FirstOrDefault(card => card.CardData.CardName == cardName);

        if (cardToDelete != null)
        {
            cardToDelete.QueueFree();
            Graveyard.Remove(cardToDelete.CardData);
            GD.Print("Card " + cardName + " removed from graveyard.");
        }
        else
        {
            GD.PrintErr("Card " + cardName + " not found in graveyard.");
        }
    }

    public void DeleteCardFromDeck(string cardName)
    {
        // Find the card in the deck
        var cardToDelete = Deck.Cards.FirstOrDefault(card => card.CardName == cardName);
        if (cardToDelete != null)
        {
            Deck.Cards.Remove(cardToDelete);
            GD.Print("Card " + cardName + " removed from deck.");
        }
        else
        {
            GD.PrintErr("Card " + cardName + " not found in deck.");
        }
    }


    public void SetBossCardInCardSequence(CardData cardData, int insertIndex)
    {
        if (CardSequence != null && insertIndex >= 0 && insertIndex <= CardSequence.Length)
        {
            System.Collections.Generic.List<CardData> cardSequenceList = new System.Collections.Generic.List<CardData>(CardSequence);
            cardSequenceList.Insert(insertIndex, cardData);
            CardSequence = cardSequenceList.ToArray();
            GD.Print("Boss card " + cardData.CardName + " added to sequence at index " + insertIndex + ".");
        }
        else
        {
            GD.PrintErr("Invalid CardSequence or insertIndex.");
        }
    }

    public void SetToGraveyard(CardData cardData)
    {
        var cardInstance = CardTemplate.Instantiate() as CardHandler;
        if (cardInstance != null)
        {
            cardInstance.Name = cardData.CardName;
            cardInstance.InitializeCard(cardData);
            cardInstance.Position = Vector2.Zero;

            Graveyard.Add(cardData);
            GraveyardNode.AddChild(cardInstance);
            GD.Print("Card " + cardData.CardName + " sent to graveyard.");
        }
        else
        {
            GD.PrintErr("Failed to instantiate CardTemplate for graveyard.");
        }
    }

    public void NextPlayerTurn()
    {   
        GameManager.Instance.PlayerDone(Multiplayer.GetUniqueId()); // Notify the GameManager that this player is done with their turn
        GameManager.Instance.Rpc(nameof(GameManager.PlayerDone), Multiplayer.GetUniqueId()); // Notify the GameManager that this player is done with their turn
    }
}
