/*
 * Runs a networked card battle from one node per peer. On the server, `_Ready` builds and shuffles
 * a deck, hands it to the sibling `PlayerCardManager`, and spawns one `Player` per peer in
 * ascending peer-id order, with `SpawnPlayer` replicated to clients by RPC. Turn order follows
 * that same sorted id list: exactly one player is in the `IsMyTurn` state, and the next turn moves
 * to the following id, wrapping around. Four element pools are kept as plain counters and shown
 * through labels and progress bars. Each frame the server polls for a dead boss or an all-dead
 * party and then shows the win or loss screen on every peer.
 */
using Godot;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

public partial class GameManager : Node
{
    /// <summary>
    /// Instantiated once per peer in `SpawnPlayer`; its root node must be a `Player`.
    /// </summary>
    [Export] public PackedScene PlayerScene;
    [Export] public Node PlayerCardManagerNode;

    [Export] public int SimulatePlayersTurn;
    [Export] public Boss Boss;

    [Export] public Node2D PlayerPosition1;
    [Export] public Node2D PlayerPosition2;
    [Export] public Node2D PlayerPosition3;
    [Export] public Node2D PlayerPosition4;


    /// <summary>
    /// Written only by `SyncUI`. A `TextureProgressBar` clamps to its own min and max, so a label
    /// can show a number the bar cannot.
    /// </summary>
    [Export] public Label airLabel;
    [Export] public Label fireLabel;
    [Export] public Label earthLabel;
    [Export] public Label waterLabel;
    [Export] public TextureProgressBar AirProgressBar;
    [Export] public TextureProgressBar FireProgressBar;
    [Export] public TextureProgressBar EarthProgressBar;
    [Export] public TextureProgressBar WaterProgressBar;

    private List<string> _availableNames = new()
    {
        "Falcon", "Nova", "Echo", "Blaze", "Rogue", "Shadow"
    };

    /// <summary>
    /// Pool counters with no bounds. `AddTo*` changes them relative to the current value, `SetTo*`
    /// replaces them, and `ClearPools` zeroes all four; each path refreshes the UI.
    /// </summary>
    public int airElementNumber = 0;
    public int fireElementNumber = 0;
    public int earthElementNumber = 0;
    public int waterElementNumber = 0;

	/// <summary>
	/// Keyed by peer id and filled by `SpawnPlayer` on each peer that runs it. It is read by turn
	/// handling, state sync and the defeat check.
	/// </summary>
	public readonly Dictionary<long, Player> Players = new();
    private MultiplayerPeerManager _peerManager;
    private Deck _deck;
    /// <summary>
    /// Assigned in `_Ready`, so it points to the most recently readied `GameManager`.
    /// </summary>
    public static GameManager Instance { get; private set; }

    private GameAudioHandler gameAudioHandler;
    public override void _Ready()
    {
        Instance = this;
        // The peer manager and audio handler are autoloads reached by absolute `/root` paths.
        _peerManager = GetNode<MultiplayerPeerManager>("/root/MultiplayerPeerManager");
        gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");

        // Only the server creates the deck and spawns players. Clients receive their players
        // through the `SpawnPlayer` RPC.
        if (Multiplayer.IsServer())
        {
            _deck = new Deck();
            AddChild(_deck);
            GetNode<PlayerCardManager>("../PlayerCardManager").Deck = _deck;
            _deck.Shuffle();
            // Gives each name a random uint key and sorts by it, which produces a random
            // permutation of the six names.
            _availableNames = _availableNames.OrderBy(x => GD.Randi()).ToList();
            
            SpawnAllPlayers();

            GD.Print("Deck loaded and shuffled: " + _deck);
            foreach (var card in _deck.Cards)
            {
                GD.Print("Card: " + card);
            }
        }
    }

    public override void _ExitTree()
    {
        if (_peerManager != null)
        {
        }
    }
	    
    /// <summary>
    /// Touches only local controls and sends nothing over the network.
    /// </summary>
    void SyncUI()
    {
        airLabel.Text = $"{airElementNumber}";
        AirProgressBar.Value = airElementNumber;
        fireLabel.Text = $"{fireElementNumber}";
        FireProgressBar.Value = fireElementNumber;
        earthLabel.Text = $"{earthElementNumber}";
        EarthProgressBar.Value = earthElementNumber;
        waterLabel.Text = $"{waterElementNumber}";
        WaterProgressBar.Value = waterElementNumber;
    }

	/// <summary>
	/// Uses ascending peer id, the same order that assigns icons and positions in `SpawnPlayer`.
	/// For example, peers 1, 2045 and 87 with 87 dead yield [1, 2045].
	/// </summary>
	public List<long> GetLivingPlayersInTurnOrder()
	{
		return Players
			.Where(p => p.Value.PlayerStateResource.CurrentState != PlayerState.State.Dead)
			.Select(p => p.Key)
			.OrderBy(id => id)
			.ToList();
	}

    /// <summary>
    /// Carries no values: the receiver redraws from its own counters, so values must first arrive
    /// through `SetTo*`.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void SyncElementPools()
    {
        SyncUI();
    }

    /// <summary>
    /// Updates from peers that are not yet in `Players` are dropped, so this has effect only after
    /// the receiver has spawned that player.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void SyncPlayerData(long peerId, string name, int state, int health)
    {
        GD.Print($"[Client] SyncPlayerData for {peerId}");
        if (!Players.ContainsKey(peerId)) return;

        var player = Players[peerId];
        player.PlayerName = name;
        player.PlayerStateResource.CurrentState = (PlayerState.State)state;
        player.Health = health;
    }

    public void PrintAllPlayerStates()
    {
       if (Players.Count == 0)
       {
           GD.Print("[GameManager] Players is EMPTY!");
           return;
       }
       
       foreach (var (peerId, player) in Players)
       {
           GD.Print($"[GameManager] Player {peerId}: State = {player.PlayerStateResource.CurrentState}");
       }
    }

    /// <summary>
    /// Unknown ids are ignored. Setting `Dead` immediately runs the all-dead check.
    /// </summary>
    public void SetPlayerState(long peerId, PlayerState.State state)
    {
       if (Players.ContainsKey(peerId))
       {
           Players[peerId].PlayerStateResource.CurrentState = state;
           GD.Print($"[GameManager] SetPlayerState: {peerId} = {state}");
           
           if (state == PlayerState.State.Dead)
               CheckAllDead();
       }
    }
    
    /// <summary>
    /// Returns false for an id that is not in `Players`.
    /// </summary>
    public bool IsCurrentPlayer(long peerId)
    {
        return Players.TryGetValue(peerId, out var player) && player.PlayerStateResource.CurrentState == PlayerState.State.IsMyTurn;
    }

    /// <summary>
    /// Runs on whichever peer receives the call and forwards the id to the `TurnManager` singleton
    /// there.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void PlayerDone(long playerId)
    {
        TurnManager.Instance.OnPlayerDone(playerId);
    }

    /// <summary>
    /// Connected peers plus this peer's own id, sorted. Each id is sent to the other peers by
    /// `Rpc`, which does not run locally here, and is then also spawned locally.
    /// </summary>
    public void SpawnAllPlayers()
    {
        var peerIds = Multiplayer.GetPeers().ToList();
        peerIds.Add(Multiplayer.GetUniqueId());
        peerIds.Sort();

	    foreach (var peerId in peerIds)
	    {
	        Rpc(nameof(SpawnPlayer), peerId);
            SpawnPlayer(peerId);
	    }
    }

	/// <summary>
	/// Authority mode accepts the call only from this node's multiplayer authority. The `HasNode`
	/// check turns a repeat spawn into a no-op.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.Authority)]
	public void SpawnPlayer(int peerId)
	{
		if (HasNode($"Player_{peerId}")) return;
		
		var player = PlayerScene.Instantiate<Player>();
        player.Name = $"Player_{peerId}";

		var playerInfo = _peerManager.GetPlayers()[peerId];
		// Falls back to "Player <id>" when the peer info has no "name" entry.
		player.PlayerName = playerInfo.ContainsKey("name") ? (string)playerInfo["name"] : $"Player {peerId}";
        // Only the local peer's own player gets a yellow name.
        if (peerId == Multiplayer.GetUniqueId())
        {
            player.PlayerNameLabel.AddThemeColorOverride("font_color", Colors.Yellow);
        }
		
		player.PlayerStateResource = new PlayerState();
		player.PlayerStateResource.CurrentState = PlayerState.State.IsWaiting;
		player.Health = 30;

        // The index in the sorted id list picks the icon and the position slot, both numbered from
        // 1. For ids [1, 3021, 77810], peer 3021 gets index 1, icon 2 and `PlayerPosition2`.
        var orderedPeerIds = Multiplayer.GetPeers().ToList();
    	orderedPeerIds.Add(Multiplayer.GetUniqueId());
    	orderedPeerIds.Sort();

    	int playerIndex = orderedPeerIds.IndexOf(peerId);
		player.PlayerIcon.Texture = (Texture2D)GD.Load($"assets/Art/Icons/PlayerIcons/character icon {playerIndex + 1}.png");

		// Added before the position lookup. The name "Player_<id>" set above is what the `HasNode`
		// guard checks for.
		AddChild(player, forceReadableName: false, InternalMode.Disabled);

		// 2. Haal de PlayerPosiiton uit het PlayerIconBarrier node
        var playerPosition = GetNode<Node2D>($"../PlayerIconBarrier/PlayerPosition{playerIndex+1}");

        // 3. Set de positie van de player op de Position2D node
        player.Position = playerPosition.GlobalPosition;

		// Gives the owning peer authority over its own player node.
		player.SetMultiplayerAuthority(peerId);

		// Sends the fresh name, state and health to each remote peer; this peer keeps its own copy
		// through `Players` below.
		foreach (var id in Multiplayer.GetPeers())
        {
            RpcId(id, nameof(SyncPlayerData),
	            peerId, player.PlayerName, (int)player.PlayerStateResource.CurrentState, player.Health);
        }

		Players[peerId] = player;
	}
	
	/// <summary>
	/// Returns the first id in the `IsMyTurn` state, or -1 when nobody has the turn.
	/// </summary>
	public int GetPlayerTurn()
	{
		foreach (var (peerId, player) in Players)
		{
			if (player.PlayerStateResource.CurrentState == PlayerState.State.IsMyTurn)
				return (int)peerId;
		}
		return -1;
	}

	/// <summary>
	/// Ends the current turn and passes it on. If no one had the turn, -1 reaches `SetNextPlayer`,
	/// which logs an error and assigns no turn.
	/// </summary>
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void SetPlayerTurn()
	{
		var playerWasTurn = GetPlayerTurn();

		foreach (var player in Players.Values)
		{
			if (player.PlayerStateResource.CurrentState == PlayerState.State.IsMyTurn)
			{
				player.PlayerStateResource.CurrentState = PlayerState.State.IsWaiting;
				break;
			}
		}

		SetNextPlayer(playerWasTurn);
	}
    
    /// <summary>
    /// Walks the sorted id list of every connected peer, dead players included. For ids [1, 40, 95]
    /// with 95 finishing, the index is 2, and (2+1)%3 = 0 gives peer 1.
    /// </summary>
    public void SetNextPlayer(int playerWasTurn)
    {
        var peerIds = Multiplayer.GetPeers().ToList();
        peerIds.Add(Multiplayer.GetUniqueId());
        peerIds.Sort();
        
        int currentIndex = peerIds.IndexOf(playerWasTurn);
        // `IndexOf` returns -1 for an unknown id, and this branch rejects that case.
        if (currentIndex >= 0 && currentIndex < peerIds.Count)
        {
            int nextIndex = (currentIndex + 1) % peerIds.Count;
            int nextPlayer = peerIds[nextIndex];

            Players[nextPlayer].PlayerStateResource.CurrentState = PlayerState.State.IsMyTurn;

            GD.Print("Player turn changed to: " + nextPlayer);
        }
        else
        {
            GD.PrintErr("Invalid player index: " + currentIndex);
        }
    }

	/// <summary>
	/// The caller decides whether this peer is the server; any other peer returns at once.
	/// </summary>
	public void DrawCards(bool isServer)
	{
		if (!isServer)
		{
			return;
		}
		
		var playerCardManager = GetNode<PlayerCardManager>("../PlayerCardManager");
		
		if (playerCardManager == null)
		{
			GD.PrintErr("PlayerCardManager not found!");
			return;
		}
		
		// Draws three cards and copies each card's entries into a Godot dictionary so the set can
		// travel as an RPC argument.
		var drawnCards = _deck.DrawCards(3);

		var cardDict = new Godot.Collections.Array<Godot.Collections.Dictionary>();
		foreach (var card in drawnCards)
		{
		    var dict = new Godot.Collections.Dictionary();
		    foreach (var kv in card.ToDictionary())
		    {
		        dict[kv.Key] = kv.Value;
		    }
		    cardDict.Add(dict);
		}

		var serverId = Multiplayer.GetUniqueId();
		var peerIds = Multiplayer.GetPeers().ToList();
		// Peer 1 is the server's id in Godot, so on the server the loop reaches its own id and
		// applies the cards directly.
		peerIds.Add(1);
		peerIds.Sort();

		// Every peer, server included, receives the same three cards.
		foreach (var peerId in peerIds)
		{
			if (peerId == serverId)
			{
				playerCardManager.SyncCards(cardDict);
			}
			else
			{
				playerCardManager.RpcId(peerId, nameof(PlayerCardManager.SyncCards), cardDict);
			}
		}
	}
	
	public void RemoveCardsFromSequence()
	{
		var playerCardManager = GetNode<PlayerCardManager>("../PlayerCardManager");

		if (playerCardManager == null)
		{
			GD.PrintErr("PlayerCardManager not found!");
			return;
		}

		playerCardManager.RemoveAllCardSequences();
	}
    
    /// <summary>
    /// Awaiting here lets callers wait until every queued card effect has resolved.
    /// </summary>
    public async Task ResolveCardsInSequence()
    {
		var playerCardManager = GetNode<PlayerCardManager>("../PlayerCardManager");

		if (playerCardManager == null)
		{
			GD.PrintErr("PlayerCardManager not found!");
			return;
		}

		await playerCardManager.ResolveCardsInSequence();
    }
	
	/// <summary>
	/// Local only: the other peers' pools are not updated.
	/// </summary>
	public void AddToAirPool(int amount)
	{
		airElementNumber += amount;
		SyncUI();
	}
	
	public void AddToFirePool(int amount)
	{
		fireElementNumber += amount;
		SyncUI();
	}
	
	public void AddToEarthPool(int amount)
	{
		earthElementNumber += amount;
		SyncUI();
	}

	public void AddToWaterPool(int amount)
	{
		waterElementNumber += amount;
		SyncUI();
	}
		/// <summary>
		/// Sends an absolute value, so every peer that receives it ends up with the same count.
		/// </summary>
		[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
		public void SetToAirPool(int amount)
		{
			airElementNumber = amount;
			SyncUI();
		}
	
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void SetToFirePool(int amount)
	{
		fireElementNumber = amount;
		SyncUI();
	}
	
	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void SetToEarthPool(int amount)
	{
		earthElementNumber = amount;
		SyncUI();
	}

	[Rpc(MultiplayerApi.RpcMode.AnyPeer)]
	public void SetToWaterPool(int amount)
	{
		waterElementNumber = amount;
		SyncUI();
	}

    /// <summary>
    /// Resets only this peer's counters and UI.
    /// </summary>
    public void ClearPools()
    {
        waterElementNumber = 0;
        fireElementNumber = 0;
        airElementNumber = 0;
        earthElementNumber = 0;
        SyncUI();
    }

    /// <summary>
    /// An empty `Players` never counts as a loss, so nothing fires before spawning. Called from
    /// `SetPlayerState` and on the server every frame.
    /// </summary>
    private void CheckAllDead()
    {
        if (Players.Count == 0)
            return;
        
        foreach (var player in Players.Values)
        {
            if (player.PlayerStateResource.CurrentState != PlayerState.State.Dead)
                return;
        }

        GD.Print("All players are dead.");

        // The server sends the loss screen to the other peers and shows it locally too.
        if (Multiplayer.IsServer())
        {
            Rpc(nameof(ShowEndScreenOnClients), false);
            ShowEndScreenOnClients(false);
        }
    }

    /// <summary>
    /// The flag picks both the screen variant and the victory or defeat music. The `GameEndScreen`
    /// node is looked up as a sibling of this node.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void ShowEndScreenOnClients(bool isWin)
    {
        GD.Print("Trying to find end screen...");
        GameEndScreen endScreen = GetParent().GetNode<GameEndScreen>("GameEndScreen");
        if (endScreen != null)
        {
            endScreen.ShowEndScreen(isWin);
            if (isWin)
            {
                gameAudioHandler.PlayMusic("victory");
            }
            else
            {
                gameAudioHandler.PlayMusic("defeat");
            }
        }
        else
        {
            GD.PrintErr("GameEndScreen not found!");
        }
    }
    
    /// <summary>
    /// Looks up the boss by its sibling path with `GetNodeOrNull`, so a missing boss logs an error
    /// instead of throwing.
    /// </summary>
    private void CheckBossDefeated()
    {
        var boss = GetNodeOrNull<Boss>("../Boss");
    
        if (boss == null)
        {
            GD.PrintErr("Boss node not found!");
            return;
        }

        if (boss.IsAlive() == false)
        {
            GD.Print("Boss is dead, triggering victory screen.");
            if (Multiplayer.IsServer())
            {
                Rpc(nameof(ShowEndScreenOnClients), true);
                ShowEndScreenOnClients(true);
            }
        }
    }

    /// <summary>
    /// The win and loss checks run each frame, and only on the server.
    /// </summary>
    public override void _Process(double delta)
    {
        if (Multiplayer.IsServer())
        {
            CheckBossDefeated();
            CheckAllDead();
        }
    }
}
