/*
 * Shows one card's data and lets the player whose turn it is drag it. A left press arms the drag,
 * and mouse motion then starts it. Starting a drag hides the other cards here and, by RPC, on the
 * other peers, then hands Godot a faded copy as the drag preview. OnDragDropped shows the cards
 * again, marks the card played and clears the hands on every peer. SetCard must be called before
 * input arrives, because _GuiInput reads CardData.
 */
using Godot;

public partial class CardUi : Panel
{
    private bool _waitingToDrag = false;
    private float _mouseHoldTimer = 0f;
    private bool _dragStartedThisPress = false;
    private const float HoldThreshold = 0.2f;

    private Vector2 _dragStartPosition;
    private PlayerCardManager _playerCardManager;
    public CardData CardData;

    public override void _Ready()
    {
        // The manager must be the great-grandparent node; if it is not, the field stays null and
        // all input is ignored.
        _playerCardManager = GetParent()?.GetParent()?.GetParent() as PlayerCardManager;
    }

    public override void _GuiInput(InputEvent @event)
    {
        if (_playerCardManager == null || CardData.IsPlayed || !_playerCardManager.GetPlayerIsTurn(Multiplayer.GetUniqueId())) return;

        if (@event is InputEventMouseButton mouseButton && mouseButton.ButtonIndex == MouseButton.Left)
        {
            // A press arms the drag and a release disarms it, so motion after a release never
            // starts one.
            _waitingToDrag = mouseButton.Pressed;
            if (mouseButton.Pressed)
            {
                _mouseHoldTimer = 0f;
                _dragStartedThisPress = false;
            }
        }

        if (_waitingToDrag && @event is InputEventMouseMotion mouseMotion)
        {
            // This adds up the distance moved, not time, so a single 1-pixel move reaches the 0.2
            // threshold.
            _mouseHoldTimer += mouseMotion.Relative.Length();

            if (!_dragStartedThisPress && _mouseHoldTimer >= HoldThreshold)
            {
                StartDrag();
            }
        }
    }

    private void StartDrag()
    {
        _dragStartedThisPress = true;
        _waitingToDrag = false;
        _dragStartPosition = Position;
        var cardThatShouldNotBeHidden = GetPath();
        _playerCardManager.HideOtherCards(cardThatShouldNotBeHidden);
        // Rpc without CallLocal reaches only remote peers, which is why HideOtherCards is also
        // called just above.
        Rpc("StartDraggingNetwork");

        Godot.Collections.Dictionary dragData = new Godot.Collections.Dictionary() { { "card", this } };
        Control preview = (Control)Duplicate((int)DuplicateFlags.UseInstantiation);
        preview.Modulate = new Color(preview.Modulate.R, preview.Modulate.G, preview.Modulate.B, 0.5f);
        preview.MouseFilter = MouseFilterEnum.Ignore;
        ForceDrag(dragData, preview);
    }

    public void SetCard(CardData card)
    {
        CardData = card;
        Node CardInfoContainer = GetNode("CardInfoContainer");
        Node BottomContainer = CardInfoContainer.GetNode("BottomContainer");
        
        CardInfoContainer.GetNode<Label>("CardName").Text = card.CardName;
        CardInfoContainer.GetNode<Label>("Element").Text = card.CardElement.ToString();
        CardInfoContainer.GetNode<Label>("Description").Text = card.CardEffectDescription;
        BottomContainer.GetNode<Label>("ArrowDirection").Text =
            card.Direction switch
            {
                ArrowDirection.None => "",
                ArrowDirection.Left => "←",
                ArrowDirection.Right => "→",
                ArrowDirection.Both => "↔",
                _ => ""
            };
        BottomContainer.GetNode<Label>("Effect").Text = card.Effects.ToString();
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void StartDraggingNetwork()
    {
        _playerCardManager.HideOtherCards(GetPath());
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void OnDragDropped()
    {
        _playerCardManager.ShowAllCards();
        CardData.IsPlayed = true;
        _playerCardManager.RemoveAllHandCards();
        // The local call clears this peer's hand, and the RPC clears the hands of the other peers.
        _playerCardManager.Rpc("RemoveAllHandCards");
    }
}
