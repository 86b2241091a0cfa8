/*
 * Runs a Godot ENet lobby in which the server owns the player list and the clients keep mirrors of
 * it. The server hands out names, pushes each player entry to peers through ReceivePlayer RPCs,
 * and relays ready flags. Once every player is ready it moves all peers to the game scene. Each
 * peer then reports back through SceneLoaded, and the server spawns players when the count covers
 * everyone. CloseLobby resets all shared state and is called before any new host or join.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

public partial class MultiplayerPeerManager : Node
{
    [Signal] public delegate void PlayerUpdatedEventHandler(long peerId);
    [Signal] public delegate void AllPlayersReadyEventHandler();
    [Signal] public delegate void LobbyClosedEventHandler();
    [Signal] public delegate void GameStartingEventHandler();

    private ENetMultiplayerPeer _peer = new ();
    /// <summary>
    /// Maps each peer id to an entry with the keys "ready" (bool), "owner" (bool) and "name"
    /// (string); the casts elsewhere rely on those exact keys and types.
    /// </summary>
    private Dictionary<long, Dictionary<string, object>> _players = [];
    /// <summary>
    /// Counts SceneLoaded reports on the server; only CloseLobby resets it to zero.
    /// </summary>
    private int _sceneLoadedCount = 0;
    private static readonly string[] PlayerNames = ["Falcon", "Nova", "Echo", "Blaze", "Rogue", "Shadow"];
    /// <summary>
    /// Pool of unused names, taken from the front and returned to the back when a player leaves.
    /// </summary>
    private List<string> _availableNames = [.. PlayerNames];

    public bool IsHost()
    {
        return Multiplayer.IsServer();
    }
    /// <summary>
    /// These handlers are removed again in _ExitTree, so subscriptions stay balanced across tree
    /// entry and exit.
    /// </summary>
    public override void _Ready()
    {
        Multiplayer.PeerConnected += OnPeerConnected;
        Multiplayer.PeerDisconnected += OnPeerDisconnected;
        Multiplayer.ConnectedToServer += OnConnectedToServer;
    }

    public void CreateLobby(int port = 9053)
    {
        // Resets peer, players, names and counter before hosting, which also emits LobbyClosed.
        CloseLobby();
        // Create the server and initialize the players dictionary
        _peer = new ENetMultiplayerPeer();
        // The second argument caps the server at 32 connected clients.
        Error result = _peer.CreateServer(port, 32);
        if (result != Error.Ok)
        {
            GD.PrintErr($"Failed to host lobby: {result}");
            // Leaves no peer assigned, so the host is never added as a player when hosting fails.
            _peer = null;
            return;
        }
        Multiplayer.MultiplayerPeer = _peer;

        // Add the host as a player
        AddPlayer(Multiplayer.GetUniqueId(), true);
    }

    public void JoinLobby(string address, int port = 9053)
    {
        CloseLobby();
        // Clear the players dictionary before joining
        _peer = new ENetMultiplayerPeer();
        // The players list stays empty here; it is filled by the server's ReceivePlayer RPCs once
        // connected.
        _peer.CreateClient(address, port);
        Multiplayer.MultiplayerPeer = _peer;

    }

    private void AddPlayer(long peerId, bool isOwner = false)
    {
        // Id 0 and repeat ids are ignored, so a RegisterPlayer for a peer the server already added
        // through OnPeerConnected does nothing.
        if (peerId == 0 || _players.ContainsKey(peerId)) return;
       // 🔹 Wähle einen Namen aus der Liste (oder fallback)
        string playerName = $"Player_{peerId}";
        // With six names the seventh player falls back to "Player_" plus its peer id, until
        // someone leaves and frees a name.
        if (_availableNames.Count > 0)
        {
            playerName = _availableNames[0]; // Nimmt den ersten Namen aus der Liste
            _availableNames.RemoveAt(0); // Entfernt den Namen aus der Liste
        }

        _players[peerId] = new Dictionary<string, object>
        {
            { "ready", false },
            { "owner", isOwner },
            { "name", playerName }  // 🔹 Nutzt den gewählten Namen
        };

        EmitSignal(SignalName.PlayerUpdated, peerId);

        // Send the player info to all existing clients
        Rpc(nameof(ReceivePlayer), peerId, isOwner, false, playerName);
    }

    private void OnPeerConnected(long id)
    {
        if (!Multiplayer.IsServer()) return;

        // Sends the newcomer every existing entry first, so its mirror is complete before its own
        // entry arrives.
        foreach (var existingPeer in _players.Keys)
        {
            Dictionary<string, object> existingPlayer = _players[existingPeer];
            RpcId(id, nameof(ReceivePlayer), existingPeer, (bool)existingPlayer["owner"], (bool)existingPlayer["ready"], (string)existingPlayer["name"]);
        }
        AddPlayer(id);

        // 🔹 Jetzt senden wir DIESES eine Spieler-Objekt an alle Peers!
        var player = _players[id];
        // Rebroadcasts the new entry to every other connected peer, skipping the newcomer itself.
        foreach (var peer in Multiplayer.GetPeers())
        {
            if (peer == id)
            {
                continue;
            }
            RpcId(peer, nameof(ReceivePlayer), id, (bool)player["owner"], (bool)player["ready"], (string)player["name"]);
        }
    }
    private void OnPeerDisconnected(long id)
    {
        if (!Multiplayer.IsServer()) return;

        GD.Print($"[MultiplayerPeerManager] Peer {id} disconnected.");

        // Spieler aus der Liste entfernen
        if (_players.ContainsKey(id))
        {
            // Returns the leaver's name to the pool before removing the entry, so the name can be
            // reused.
            _availableNames.Add((string)_players[id]["name"]);
            _players.Remove(id);
        }

        foreach (var peer in Multiplayer.GetPeers())
        {
            if (peer == id)
            {
                continue;
            }

            RpcId(peer, nameof(RemovePlayerFromClients), id);
        }
        
        EmitSignal(SignalName.PlayerUpdated, id);
    }
    private void OnConnectedToServer()
    {
        // Peer 1 is always the server in Godot's high-level multiplayer.
        RpcId(1, nameof(RegisterPlayer), Multiplayer.GetUniqueId());
    }

    /// <summary>
    /// GetRemoteSenderId is 0 for a direct local call, so local calls pass. A remote caller passes
    /// only when it claims its own id, which stops one peer from acting for another.
    /// </summary>
    private bool IsCalledByPeer(long peerId)
    {
        long senderId = Multiplayer.GetRemoteSenderId();
        return senderId == 0 || senderId == peerId;
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void RegisterPlayer(long id)
    {
        if (!Multiplayer.IsServer()) return;
        if (!IsCalledByPeer(id)) return;

        AddPlayer(id);
    }
    /// <summary>
    /// Clients call this on the server to flip their own ready flag; the host can call ToggleReady
    /// directly.
    /// </summary>
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    public void ServerToggleReady(long peerId)
    {
        if (!Multiplayer.IsServer()) return;
        if (!IsCalledByPeer(peerId)) return;

        ToggleReady(peerId);
    }

    public void ToggleReady(long peerId)
    {
        // Unknown ids do nothing, so a late toggle after removal sends no update.
        if (!_players.ContainsKey(peerId)) return;

        _players[peerId]["ready"] = !(bool)_players[peerId]["ready"];

        // Sends the new value rather than a toggle, so client mirrors cannot drift if a message is
        // repeated.
        Rpc(nameof(UpdatePlayerReady), peerId, (bool)_players[peerId]["ready"]);
        EmitSignal(SignalName.PlayerUpdated, peerId);

        CheckAllPlayersReady();
    }
    [Rpc(MultiplayerApi.RpcMode.Authority)]
    private void UpdatePlayerReady(long id, bool isReady)
    {
        if (_players.ContainsKey(id))
        {
            _players[id]["ready"] = isReady;
            EmitSignal(SignalName.PlayerUpdated, id);
        }
    }
    private void CheckAllPlayersReady()
    {
        // Only the server decides when the game starts. An empty player list passes the loop and
        // starts it straight away.
        if (!Multiplayer.IsServer()) return;

        foreach (var player in _players.Values)
        {
            if (!(bool)player["ready"]) return;
        }
        // The GameStarting signal goes out before the scene switch so client UI can react first.
        // The host runs LoadGameScene itself because Rpc skips the local peer.
        Rpc(nameof(ClientStartGame));
        Rpc(nameof(LoadGameScene));
        if (Multiplayer.IsServer())
        {
            LoadGameScene();
        }
        
        EmitSignal(SignalName.AllPlayersReady);
    }
    [Rpc(MultiplayerApi.RpcMode.Authority)]
    private void ClientStartGame()
    {
        EmitSignal(SignalName.GameStarting);  // This will trigger StartButton on clients
    }
    [Rpc(MultiplayerApi.RpcMode.Authority)]
    public void LoadGameScene()
    {
        SceneManager sceneManager = (SceneManager)GetNode("/root/SceneManager");
        sceneManager.SwitchScene("Game");
        // Deferred so the wait begins after SwitchScene has returned and the tree has had a chance
        // to change.
        CallDeferred(nameof(NotifySceneLoadedAsync)); // Async handling
    }

    /// <summary>
    /// async void, so the try/catch is the only thing that handles errors here; nothing awaits this
    /// method.
    /// </summary>
    private async void NotifySceneLoadedAsync()
    {
        try
        {
            // Wait for the scene to fully load
            await ToSignal(GetTree(), "node_added");

            // Wait until GameManager is present
            while (GetTree().CurrentScene.GetNodeOrNull("GameManager") == null)
            {
                // Polls every half second until the new scene has a child named GameManager,
                // because node_added may fire before it exists.
                await ToSignal(GetTree().CreateTimer(0.5f), "timeout");
            }

            // Notify the host that the scene is loaded
            if (Multiplayer.IsServer())
            {
                SceneLoaded(Multiplayer.GetUniqueId());
            }
            else
            {
                RpcId(1, nameof(SceneLoaded), Multiplayer.GetUniqueId());
            }
        }
        catch (Exception e)
        {
            GD.PrintErr("Error in NotifySceneLoadedAsync: " + e.Message);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]  // Server receives RPC
    public void SceneLoaded(long peerId)
    {
        if (!Multiplayer.IsServer()) return;
        if (!IsCalledByPeer(peerId)) return;

        _sceneLoadedCount++; // Increment scene loaded counter

       
        // The target is the number of connected clients plus the host; with two clients the
        // threshold is 3.
        GD.Print($"Client {peerId} has loaded the scene ({_sceneLoadedCount}/{Multiplayer.GetPeers().Count() + 1})");

        // If all clients have loaded the scene, start spawning players
        if (_sceneLoadedCount >= Multiplayer.GetPeers().Count() + 1)
        {
            // The counter is never reset after spawning, so any later report past the threshold
            // calls SpawnAllPlayers again.
            GameManager gameManager = (GameManager)GetTree().CurrentScene.GetNode("GameManager");
            gameManager.SpawnAllPlayers();
        }
    }

    [Rpc(MultiplayerApi.RpcMode.Authority)]  // Ensures the server sends the data
    private void ReceivePlayer(long id, bool isOwner, bool isReady, string name)
    {
        _players[id] = new Dictionary<string, object>
        {
            { "ready", isReady },
            { "owner", isOwner },
            { "name", name }
        };

        EmitSignal(SignalName.PlayerUpdated, id);
    }

    [Rpc(MultiplayerApi.RpcMode.Authority)]
    private void RemovePlayerFromClients(long id)
    {
        GD.Print($"[Client {Multiplayer.GetUniqueId()}] Removing player {id}");
        // Entferne den Spieler auf dem Client
        if (_players.ContainsKey(id))
        {
            _players.Remove(id);

            GD.Print($"[MultiplayerPeerManager] Removing player {id} on client.");
            EmitSignal(SignalName.PlayerUpdated, id);
        }
    }

    [Rpc(MultiplayerApi.RpcMode.Authority)]
    public void CloseLobby()
    {
        // The peer may already be null after a failed CreateServer or an earlier close.
        if (_peer != null)
        {
            _peer.Close();
            _peer = null;
        }
        Multiplayer.MultiplayerPeer = null;
        _players.Clear();

        // 🔹 Reset aller Variablen
        _sceneLoadedCount = 0;
        // Rebuilds the name pool from the fixed list, so the next lobby starts with all six names.
        _availableNames = [.. PlayerNames];

        GD.Print("Lobby geschlossen und vollständig zurückgesetzt.");
        EmitSignal(SignalName.LobbyClosed); // Lobby-Signal senden
    }
    public void LeaveLobby()
    {
        if (!Multiplayer.HasMultiplayerPeer()) return;

        // The client notifies the server before CloseLobby drops its peer; once the peer is
        // cleared, no RPC can go out.
        if (!IsHost()) // **Nur Clients senden diesen RPC**
        {
            RpcId(1, nameof(UnregisterPlayer), Multiplayer.GetUniqueId());
        }

        CloseLobby(); // Verbindung trennen
    }
    [Rpc(MultiplayerApi.RpcMode.AnyPeer)]
    private void UnregisterPlayer(long id)
    {
        if (!Multiplayer.IsServer()) return;
        if (!IsCalledByPeer(id)) return;

        GD.Print($"[SERVER] Player {id} requested to leave lobby");

        // Entferne den Spieler aus der Lobby
        if (_players.ContainsKey(id))
        {
            // Mirrors OnPeerDisconnected, so whichever path removes the player first returns the
            // name; the later path finds no entry and does nothing.
            _availableNames.Add((string)_players[id]["name"]);
            _players.Remove(id);

            EmitSignal(SignalName.PlayerUpdated, id);

            // Benachrichtigen der anderen Clients, dass sich die Spielerliste ändert
            Rpc(nameof(RemovePlayerFromClients), id);
        }
    }

    /// <summary>
    /// Returns the live dictionary, so callers see later changes and can also modify it.
    /// </summary>
    public Dictionary<long, Dictionary<string, object>> GetPlayers() => _players;
    public override void _ExitTree()
    {
        Multiplayer.PeerConnected -= OnPeerConnected;
        Multiplayer.PeerDisconnected -= OnPeerDisconnected;
        Multiplayer.ConnectedToServer -= OnConnectedToServer;
        
    }
}
