/*
 * Toggles whether every peer sees the cards: a press applies the new state locally, then sends it
 * by RPC so each peer runs the same show/hide logic.
 */
using Godot;

public partial class AllSeeCardsButton : CheckButton
{
    [Export] private PlayerCardManager _playerCardManager;
    [Export] private GameManager _gameManager;
    private Player[] _players;

    public override void _Ready()
    {
        Pressed += OnPressed;
    }

    private void OnPressed()
    {
        bool isPressed = IsPressed();
        SyncButtonState(isPressed);
        // The attribute does not set CallLocal, so the Rpc does not run here, and the local call
        // above is needed.
        Rpc(nameof(SyncButtonState), isPressed);
    }


    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void SyncButtonState(bool isPressed)
    {
        SetPressed(isPressed);
        int playerId = _gameManager.GetPlayerTurn(); // Get current player turn for all
        // When off, only the peer whose turn it is keeps its cards visible.
        if (isPressed == false)
        {
            if (playerId == Multiplayer.GetUniqueId())
            {
                _playerCardManager.ShowCardsForPlayer();
            }
            else
            {
                _playerCardManager.HideCardsForPlayer();
            }
        }
        else
        {
            _playerCardManager.ShowCardsForPlayer();
        }
    }

}
