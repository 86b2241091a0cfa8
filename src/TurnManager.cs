/*
 * Drives the game's phase loop over the network. The server advances state by running
 * UpdateGameState locally and by RPC on every peer, and each peer then runs the handler mapped to
 * the new phase. Most handlers do their work and, on the server only, advance again at once, so
 * one advance can run through several phases in one call. The draft phase is the exception: it
 * awaits one TaskCompletionSource per living player, which OnPlayerDone completes. Cards are
 * resolved through GameManager, then the played cards are moved to the graveyard node and synced
 * to clients by node path.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

public partial class TurnManager : Node
{
    /// <summary>
    /// Raised from UpdateGameState with the new phase cast to int, after that phase's handler has
    /// finished.
    /// </summary>
    [Signal] public delegate void PhaseStartedEventHandler(int state);
    [Signal] public delegate void TurnCompletedEventHandler(int turn);

    /// <summary>
    /// Set in _Ready, and NextState reaches the other methods through it, so the last TurnManager
    /// to run _Ready is the one used.
    /// </summary>
    public static TurnManager Instance { get; private set; }
    public GameState.GameStates _currentState;
    private int _turnNumber = 0;

    /// <summary>
    /// Passed to the boss in the risk phase; StartTurn resets it to 1.
    /// </summary>
    private int _riskLevel = 1;

    private int _startingPlayerIndex = 0; // Tracks who starts the hand each turn
    private Dictionary<GameState.GameStates, Func<Task>> _stateHandlers;
	[Export] private Label _gameStateLabel;
	[Export] private GameManager _gameManager;
	[Export] private PlayerCardManager _playerCardManager;
	[Export] private Label _currentTurnLabel;
	[Export] private Boss _boss;
	[Export] private BossCardManager _bossCardManager;
	[Export] private Node2D _graveyard;
	[Export] private PlayerCardManager playerCardManager;
	private Node CardSequenceHBox;
	private GameAudioHandler gameAudioHandler;

	private CardResolver _cardResolver;
	
	/// <summary>
	/// Non-null only while a draft turn is waiting, which OnPlayerDone uses to ignore presses
	/// outside a wait.
	/// </summary>
	private TaskCompletionSource<bool> _playerDone;
	
    public override void _Ready()
    {
	    // Starting at TurnEnd means the first advance moves to the state that follows TurnEnd in
	    // the enum, wrapping through GetNextState.
	    Instance = this;
	    
		// Set default state
		_currentState = GameState.GameStates.TurnEnd;
		gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");

		// Flexibler Fallback: Pfad absolut oder einfacher Name
		if (_gameStateLabel == null)
			_gameStateLabel = GetNode<Label>("./GameStateLabel");
		
		if (_currentTurnLabel == null)
			_currentTurnLabel = GetNode<Label>("./currentTurnLabel");
			
		_cardResolver = GetNode<CardResolver>("/root/Game/CardResolver");

		// Map states to their handler methods
		_stateHandlers = new Dictionary<GameState.GameStates, Func<Task>>
		{
			{ GameState.GameStates.TurnStart, HandleStatusTick },
			{ GameState.GameStates.BossCardReveal, HandleBossCardReveal },
			{ GameState.GameStates.PlayerDraft, HandlePlayerDraft },
			{ GameState.GameStates.PlayerSequence, HandlePlayerSequence },
			{ GameState.GameStates.RiskDecision, HandleRiskDecision },
			{ GameState.GameStates.BossPhase, HandleBossSequence },
			{ GameState.GameStates.ResolveCards, HandleResolveSequence },
			{ GameState.GameStates.ElementalEffects, HandleElementEffects },
			{ GameState.GameStates.TurnEnd, HandleCleanup }

		};
		
		// Read from the exported playerCardManager; if it is null, MoveCardsToGraveyard logs an
		// error and does nothing.
		CardSequenceHBox = playerCardManager.CardSequenceHBox;
        StartTurn();
    }
    
    /// <summary>
    /// Only bumps the counter and resets the risk level to 1; phase changes start from
    /// UpdateGameState, not here.
    /// </summary>
    private void StartTurn()
    {
        _turnNumber++;
	    _riskLevel = 1;
	    GD.Print("Turn number: " + _turnNumber);
    }

    
    // State-Handler-Methoden
    private static GameState.GameStates GetNextState(GameState.GameStates current)
    {
	    // Modulo over the member count wraps the last state back to value 0, e.g. with nine
	    // members, 8 becomes (8 + 1) % 9 = 0. Order follows the enum's numeric values, not the
	    // order of the handler map.
	    int next = ((int)current + 1) % Enum.GetValues(typeof(GameState.GameStates)).Length;
        return (GameState.GameStates)next;
    }
    
    /// <summary>
    /// Unknown states fall back to the enum's own name.
    /// </summary>
    private string FormatStateName(GameState.GameStates state)
    {
	    switch (state)
	    {

		    case GameState.GameStates.TurnStart:
			    return "Turn Start";
		    case GameState.GameStates.BossCardReveal:
			    return "Boss Card Reveal";
		    case GameState.GameStates.PlayerDraft:
			    return "Player Draft";
		    case GameState.GameStates.PlayerSequence:
			    return "Player Sequence";
		    case GameState.GameStates.RiskDecision:
			    return "Risk Decision";
		    case GameState.GameStates.BossPhase:
			    return "Boss Phase";
		    case GameState.GameStates.ResolveCards:
			    return "Resolve Cards";
		    case GameState.GameStates.ElementalEffects:
			    return "Elemental Effects";
		    case GameState.GameStates.TurnEnd:
			    return "Turn End";
		    default:
			    return state.ToString();
	    }
	    
    }
    
    /// <summary>
    /// No tick work here; the server just passes on to the next phase.
    /// </summary>
    private Task HandleStatusTick()
    {
	    GD.Print("HandleStatusTick called");
	    if (Multiplayer.IsServer()) 
		    NextGameStateInternal();
	    
		return Task.CompletedTask;
    }
    
    private Task HandleBossCardReveal()
    {
	    GD.Print("HandleBossCardReveal called");
	    // Called on every peer, since UpdateGameState runs on all of them; only the server shows
	    // the card and tells clients. If PlayCard returns null, the server does not advance from
	    // this phase.
	    CardData bossCard = _boss.PlayCard();
	    
	    if (Multiplayer.IsServer())
	    {
		    if (bossCard != null)
		    {
			    _bossCardManager.ShowCard(bossCard);
			    gameAudioHandler.PlaySFX("bosscardreveal");
			    Godot.Collections.Dictionary bossCardDict = bossCard.ToDictionary();
			    // Nodes can't be passed as RPC arguments, so clients get the card as a dictionary.
			    _bossCardManager.Rpc("RpcShowCard", bossCardDict);
			    
			    NextGameStateInternal();
		    }
	    }
		return Task.CompletedTask;
	    
    }
    
    private Task HandleBossSequence()
    {
	    GD.Print("HandleBossSequence called");
	    
	    if (Multiplayer.IsServer())
		    {
			    GD.Print("Length of player card sequence: " + _playerCardManager.GetCountOfCardsInSequence());
			    // The int overload of GD.RandRange includes both ends, so with 3 cards the index
			    // is 0 to 3, giving four slots including after the last card. The same index goes
			    // to clients so every sequence matches.
			    int index = GD.RandRange(0, _playerCardManager.GetCountOfCardsInSequence());
			    // add boss card to sequence at random position
			    _bossCardManager.InsertCardIntoSequence(index);
			    _bossCardManager.Rpc("RpcInsertCardIntoSequence", index);

			    NextGameStateInternal();
		    }
	    
	    return Task.CompletedTask;
    }
    
    private Task HandleRiskDecision()
    {
	    GD.Print("HandleRiskDecision called");

	    // Runs on every peer with the current level.
	    _boss.HandleRiskDecision(_riskLevel); // call boss 
	    
	    if (Multiplayer.IsServer()) 
		    NextGameStateInternal();

	    return Task.CompletedTask;
    }
    
    private async Task HandlePlayerDraft()
    {
	    List<long> players = _gameManager.GetLivingPlayersInTurnOrder();
	    
	    TurnPassButton.Instance.SetInteractable(false);
	    
	    // Printing all player states for debugging
	    _gameManager.PrintAllPlayerStates();
	    
	    // One player at a time: the loop doesn't move to the next id until OnPlayerDone completes
	    // that player's wait.
	    foreach (long playerId in players)
	    {
		    _gameManager.SetPlayerState(playerId, PlayerState.State.IsMyTurn);

		    GD.Print($"[TurnManager] Giving turn to player {playerId}");

		    // Run once per player turn on every peer, with this peer's server flag passed through.
		    _gameManager.DrawCards(Multiplayer.IsServer());
		    // Show whose turn it is

		    if (_currentTurnLabel != null)
		    {
			    if (_gameManager.Players.TryGetValue(playerId, out var player))
			    {
				    _currentTurnLabel.Text = player.PlayerName + "'s Turn";
			    }
			    else
			    {
				    _currentTurnLabel.Text = $"Player {playerId}'s Turn"; // fallback
			    }
		    }

		    await WaitForPlayerToFinish(playerId);
		    // Reset only after the player finished, so within this loop one player at a time is
		    // IsMyTurn.
		    _gameManager.SetPlayerState(playerId, PlayerState.State.IsWaiting);
	    }

	    // After the draft, if this is the server, advance to the next state
	    if (Multiplayer.IsServer())
	    {
		    NextGameStateInternal();
	    }

    }
    
    // This is called remotely when a player clicks "Done"
    public void OnPlayerDone(long playerId)
    {
	    // Calls for anyone but the current player, or when no wait is pending, are ignored.
	    // TrySetResult makes a second call for the same wait a no-op instead of throwing.
	    if (_playerDone != null && _gameManager.IsCurrentPlayer(playerId))
	    {
		    _playerDone.TrySetResult(true);
	    }
    }
    
    /// <summary>
    /// A fresh source per player; clearing it afterwards makes calls that arrive between waits get
    /// ignored.
    /// </summary>
    private async Task WaitForPlayerToFinish(long playerId)
    {
	    _playerDone = new TaskCompletionSource<bool>();
	    await _playerDone.Task; // wait until OnPlayerDone is called
	    _playerDone = null;
    }
    
    private Task HandlePlayerSequence()
    {
	    GD.Print("HandlePlayerSequence called");
	    // process sequence

	    if (Multiplayer.IsServer()) 
		    NextGameStateInternal();
	    
	    return Task.CompletedTask;
    }

   /// <summary>
   /// Each CardHandler in the sequence box is placed on the graveyard, handled locally, and sent by
   /// node path to the other peers, so that path must match on all of them. Other Control children
   /// only get their layout reset.
   /// </summary>
   private void MoveCardsToGraveyard()
{
    GD.Print(" MoveCardsToGraveyard aufgerufen");
    if (CardSequenceHBox == null)
    {
	    GD.PrintErr("CardSequenceHBox nicht gesetzt!");
	    return;
    }

    if (_graveyard == null)
    {
	    GD.PrintErr("Graveyard nicht gesetzt!");
	    return;
    }

    Godot.Collections.Array<Godot.Node> children = CardSequenceHBox.GetChildren();
    GD.Print($"Card number found: {children.Count}");

    // A child that is both a CardHandler and a Control takes only the first branch.
    foreach (var child in children)
    {
        GD.Print($"Karte gefunden: {child.Name}");
        if (child is CardHandler cardHandler)
        {
	        cardHandler.GlobalPosition = _graveyard.GlobalPosition;
	        _playerCardManager.SendPlayedCardToGraveyardNetwork(cardHandler.GetPath());
	        _playerCardManager.Rpc("SendCardsToGraveyardExceptNetwork", cardHandler.GetPath());
	        GD.Print(cardHandler.GlobalPosition);
	        GD.Print(_graveyard.GlobalPosition);
        }
        else if (child is Control ctrl)
        {
	        //Adjust card design
            ctrl.Position = Vector2.Zero;
            // Zero anchors and ShrinkBegin keep the control at its minimum size from the top left,
            // with scale reset to 1.
            ctrl.SizeFlagsHorizontal = Control.SizeFlags.ShrinkBegin;
            ctrl.SizeFlagsVertical = Control.SizeFlags.ShrinkBegin;
            ctrl.AnchorLeft = 0;
            ctrl.AnchorTop = 0;
            ctrl.AnchorRight = 0;
            ctrl.AnchorBottom = 0;
            ctrl.PivotOffset = Vector2.Zero;
            ctrl.Scale = Vector2.One;
            
        }

        GD.Print($"Card  '{child.Name}' was moved to graveyarn.");
    }
}


    /// <summary>
    /// Clients do nothing here; they follow the server's advance.
    /// </summary>
    private async Task HandleResolveSequence()
	{
		GD.Print("HandleCleanup called");
		// Any resolution effects here

		if (Multiplayer.IsServer())
		{
			// The advance waits until every card in the sequence has been resolved.
			await _gameManager.ResolveCardsInSequence();
			NextGameStateInternal();
			MoveCardsToGraveyard();
		}
	}
    
    
    private Task HandleElementEffects()
    {
	    GD.Print("HandleElementEffects called");
	    if (Multiplayer.IsServer()) 
		    NextGameStateInternal();

	    return Task.CompletedTask;
    }
    
    /// <summary>
    /// Clears the sequence on every peer; ClearPools runs after the server's advance call has
    /// returned.
    /// </summary>
    private Task HandleCleanup()
    {
	    GD.Print("HandleCleanup called");
	    // cleanup end of turn effects
	    _gameManager.RemoveCardsFromSequence();
	    if (Multiplayer.IsServer()) 
		    NextGameStateInternal();
	    
	    _gameManager.ClearPools();
	    return Task.CompletedTask;
    }
    
    private void RotateStartingPlayer()
    {
       
    }
    

    // Called when a player clicks "Done"
    
    private void OnDoneButtonPressed()
    {
	    // Send RPC to server that this player is done
	    GameManager.Instance.RpcId(1, "PlayerDone", Multiplayer.GetUniqueId());
    }
    
   
    // method for client to call
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void RequestNextState()
    {
	    // Runs NextGameStateInternal on the peer that receives the call.
	    NextGameStateInternal(); // called on server to actually advance the state
    }

    /// <summary>
    /// Calls UpdateGameState directly and then by RPC. Rpc doesn't run the method on the calling
    /// peer unless it is marked CallLocal, so without the direct call the server would never change
    /// its own state.
    /// </summary>
    private void NextGameStateInternal() // only to be called on Server
    {
	    UpdateGameState();
	    Rpc("UpdateGameState");
    }

    /// <summary>
    /// The server advances at once; any other peer asks peer 1, the server's id in Godot's
    /// multiplayer API.
    /// </summary>
    public void NextState()
    {
	    // called by a client -> ask the server to do the state change
	    if (Multiplayer.IsServer())
	    {
		    TurnManager.Instance.NextGameStateInternal();
	    }
	    else
	    {
		    TurnManager.Instance.RpcId(1, nameof(RequestNextState));
	    }
    }
    
    [Rpc(MultiplayerApi.RpcMode.Authority)]
    public async void UpdateGameState()
    {
	    GD.Print(_currentState);
        // Switch to the next state
        _currentState = GetNextState(_currentState);
        var state = _currentState;
        // Handlers that finish synchronously advance again from inside the await below, so later
        // phases emit PhaseStarted and set the label before this call emits its own signal.
        GD.Print(_currentState);
        _gameStateLabel.Text = FormatStateName(_currentState);

        // Execute state-specific handler if any
        if (_stateHandlers.ContainsKey(_currentState))
            await _stateHandlers[_currentState]();

        // Notify listeners of the state change
        EmitSignal(nameof(PhaseStarted), (int)state);
        

    }
    
    
}
