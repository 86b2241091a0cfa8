/*
 * Displays one card and lets the local player drag it during their turn, mirroring hover, drag
 * start and play to the other peers through RPCs. _Ready finds the manager three levels up the
 * tree and hooks the card texture's mouse enter and exit events. _GuiInput sums mouse motion while
 * the left button is held and calls StartDrag once the sum passes HoldThreshold. StartDrag hides
 * the other cards locally and remotely, then starts a Godot drag with a half-transparent copy as
 * the preview. InitializeCard fills the textures, labels and a per-card edge shader from a
 * CardData.
 */
using Godot;
using System;
using System.Linq;

public partial class CardHandler : Control
{
	public static CardHandler Instance { get; private set; }

	[Export] public TextureRect CardTexture;
	[Export] public TextureRect InnerCardTexture;
	[Export] public Label CardName;
	[Export] public Label CardDescription;
	[Export] public AnimationPlayer CardAnimationPlayer;
	[Export] public Panel CardFrontBackgroundEdge;
	
	public CardData CardData;
	private PlayerCardManager _playerCardManager;
	
	public override void _Ready()
	{
		// The card must sit exactly three levels below the PlayerCardManager; otherwise the cast
		// yields null and _GuiInput ignores all input.
		_playerCardManager = GetParent()?.GetParent()?.GetParent() as PlayerCardManager;
		CardTexture.MouseEntered += OnMouseEntered;
		CardTexture.MouseExited += OnMouseExited;
	}
	
	/// <summary>
	/// Compared in _GuiInput against the summed length of mouse motion while the button is held.
	/// </summary>
	private const float HoldThreshold = 0.2f;

	private bool _waitingToDrag = false;
	private float _mouseHoldTimer = 0f;
	private bool _dragStartedThisPress = false;
	private Vector2 _dragStartPosition;
	
	public override void _GuiInput(InputEvent @event)
	{
		// Cards already marked played by OnDragDropped can no longer be dragged.
		if (_playerCardManager == null || this.CardData.IsPlayed) return;

		if (!_playerCardManager.GetPlayerIsTurn(Multiplayer.GetUniqueId())) return;
		// Start tracking mouse button press
		if (@event is InputEventMouseButton mb && mb.ButtonIndex == MouseButton.Left)
		{
			// A release clears the flag, so motion after letting go never starts a drag.
			_waitingToDrag = mb.Pressed;
			if (mb.Pressed)
			{
				// Reset on each press so one press can start at most one drag.
				_mouseHoldTimer = 0f;
				_dragStartedThisPress = false;
			}
		}
        // Track mouse movement while waiting to drag
        if (_waitingToDrag && @event is InputEventMouseMotion mm)
        {
            // Accumulate movement distance
            _mouseHoldTimer += mm.Relative.Length();

            // Start drag if we’ve moved far enough
			if (!_dragStartedThisPress && _mouseHoldTimer >= HoldThreshold)
			{
				// Example: a first motion of (0.1, 0.2) adds about 0.22, which passes 0.2, so the
				// drag starts. _dragStartedThisPress then blocks a second start within the same
				// press.
				StartDrag();
			}
        }
	}
	
	private void StartDrag()
	{
		_dragStartedThisPress = true;
		_waitingToDrag = false;
		_dragStartPosition = Position;

		_playerCardManager.HideOtherCards(GetPath());
		// CallLocal is false, so the RPC reaches only the other peers. The local hide is the line
		// above.
		Rpc(nameof(StartDraggingNetwork));

		var dragData = new Godot.Collections.Dictionary
		{
			{ "card", this }
		};

		// Duplicate the card for dragging preview
		var preview = (Control)this.Duplicate((int)DuplicateFlags.UseInstantiation);
		// Only alpha changes, so the preview keeps its colours at half opacity.
		preview.Modulate = new Color(preview.Modulate.R, preview.Modulate.G,
			preview.Modulate.B, .5f);
		preview.MouseFilter = MouseFilterEnum.Ignore; // Prevent interference with mouse events
		// The dictionary carries this card under the key "card" for whichever control receives the
		// drop.
		ForceDrag(dragData, preview); 
	}
	
	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void StartDraggingNetwork()
	{
		_playerCardManager.HideOtherCards(GetPath());
	}

	/// <summary>
	/// Marks the card played so it can no longer be dragged. It then asks the other peers' managers
	/// to send every card except this path to the graveyard.
	/// </summary>
	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void OnDragDropped()
	{
		_playerCardManager.ShowAllCards();
		CardData.IsPlayed = true;
		_playerCardManager.Rpc(nameof(PlayerCardManager.SendCardsToGraveyardExceptNetwork), GetPath());
	}
	
	public void InitializeCard(CardData CardDataResource)
	{
		CardTexture.Texture	= GetCardTexture(CardDataResource.CardElement, CardDataResource.CardType);
		InnerCardTexture.Texture = CardDataResource.InnerCardImage;
		CardName.Text = CardDataResource.CardName;
		CardDescription.Text = CardDataResource.CardEffectDescription ;
		CardData = CardDataResource;
		// The material is duplicated so setting shader parameters affects only this card, not
		// every card sharing the scene's material.
		ShaderMaterial sourceMaterial = CardFrontBackgroundEdge.Material as ShaderMaterial;
		ShaderMaterial material = sourceMaterial.Duplicate() as ShaderMaterial;
		material.SetShaderParameter("base_color", new Color(0.05f, 0.05f, 0.05f, 0.3f));

		//Colouring the card back edge depending on card element
		material.SetShaderParameter("glow_color", GetCardEdgeEffectColor(CardDataResource.CardElement, CardDataResource.CardType));
		CardFrontBackgroundEdge.Material = material;
	}
	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void HighlightCard()
	{
		Modulate = new Color(1, 0.2f, 0.2f, 1); // Red tint
	}

	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void UnhighlightCard()
	{
		// Skips a node already freed when a late RPC arrives.
		if (!IsInstanceValid(this)) return;
		Modulate = new Color(1, 1, 1, 1); // Normal
	}
	/// <summary>
	/// Every type other than PLAYER gets the boss frame. A PLAYER card with an element outside the
	/// four cases breaks out and returns null. CacheMode.Reuse returns an already loaded texture
	/// instead of reading the file again.
	/// </summary>
	private Texture2D GetCardTexture(ElementType elementType, CardType cardType)
	{
		switch (cardType)
		{
			case CardType.PLAYER:
				switch (elementType)
				{
					case ElementType.AIR:
						return ResourceLoader.Load<Texture2D>("res://assets/PlayerCardBorder/air frame.png", null, ResourceLoader.CacheMode.Reuse);
					case ElementType.EARTH:
						return ResourceLoader.Load<Texture2D>("res://assets/PlayerCardBorder/earth frame.png", null, ResourceLoader.CacheMode.Reuse);
					case ElementType.FIRE:
						return ResourceLoader.Load<Texture2D>("res://assets/PlayerCardBorder/fire frame.png", null, ResourceLoader.CacheMode.Reuse);
					case ElementType.WATER:
						return ResourceLoader.Load<Texture2D>("res://assets/PlayerCardBorder/water frame.png", null, ResourceLoader.CacheMode.Reuse);
				}
				break;
			default:
				return ResourceLoader.Load<Texture2D>("res://assets/BossCardBorder/boss frame var 4.png", null, ResourceLoader.CacheMode.Reuse);
		}

		return null;
	}
	/// <summary>
	/// Uses the same branching as GetCardTexture. Non-PLAYER types share one colour, and an
	/// unmatched PLAYER element reaches the final return.
	/// </summary>
	private Color GetCardEdgeEffectColor(ElementType elementType, CardType cardType)
	{
		switch (cardType)
		{
			case CardType.PLAYER:
				switch (elementType)
				{
					case ElementType.AIR:
						return new Color(1, 0.95f, 1, 20);
					case ElementType.EARTH:
						return new Color(0.6f, 1, 0.6f, 20);
					case ElementType.FIRE:
						return new Color(1, 0.8f, -0.25f, 20);
					case ElementType.WATER:
						return new Color(0.5f, 1, 1, 20);
				}
				break;
			default:
				return new Color(1, 0.9f, 0, 30); 

		}
		return new Color(0, 0, 0, 40);
	}

	public void FlipCard()
	{
		CardAnimationPlayer.Play("FlipCard");
	}
	
	public void ShakeCard()
	{
		CardAnimationPlayer.Play("ShakeCard");
	}
	
	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void PopCard()
	{
		CardAnimationPlayer.Play("PopCard");
	}
	
	public void DropCard()
	{
		CardAnimationPlayer.Play("DropCard");
	}
	private void HoverCard(CardHandler card, bool hovered)
	{
		if (!_playerCardManager.GetPlayerIsTurn(Multiplayer.GetUniqueId())) return;

		var hand = _playerCardManager.CardsContainer;
		// The index counts only CardHandler children, while the bounds check below compares it
		// with the container's full child count.
		int cardIndex = _playerCardManager.CardsContainer.GetChildren()
			.OfType<CardHandler>()
			.ToList()
			.IndexOf(card); // find the index in the hand

		// If the card is not in hand, skip
		if (cardIndex < 0 || cardIndex >= hand.GetChildCount()) return;

		// Enlarging needs the card to still be in the hand. Any other case restores normal size
		// and layer.
		if (hovered && card.GetParent() == hand)
		{
			card.Scale = new Vector2(1.05f, 1.05f);
			card.ZIndex = 2;
			// An index is sent instead of a path, so the receiving peer resolves the card by its
			// position in its own container.
			Rpc(nameof(HoverCardNetwork), cardIndex, true);
		}
		else
		{
			card.Scale = new Vector2(1.0f, 1.0f);
			card.ZIndex = 1;
			Rpc(nameof(HoverCardNetwork), cardIndex, false);
		}
	}

	[Rpc(mode: MultiplayerApi.RpcMode.AnyPeer, CallLocal = false)]
	public void HoverCardNetwork(int cardIndex, bool hovered)
	{
		// GetChild uses the raw child index, so it matches the sender's card only when both peers
		// hold the same children in the same order.
		var card = _playerCardManager.CardsContainer.GetChild<CardHandler>(cardIndex);

		if (hovered)
		{
			card.Scale = new Vector2(1.05f, 1.05f);
			card.ZIndex = 2;
		}
		else
		{
			card.Scale = new Vector2(1.0f, 1.0f);
			card.ZIndex = 1;
		}

	}
	
	public void OnMouseEntered() => HoverCard(this, true);
	public void OnMouseExited() => HoverCard(this, false);
	
}
