/*
 * Lobby screen that drives the MultiplayerPeerManager autoload. Host and join both use port 9053,
 * and afterwards the layout swaps to a ready button. A ready press goes straight to the manager on
 * the server, or as an RPC to peer 1 from a client. Manager signals rebuild the player list and
 * set status text, and _ExitTree detaches every handler attached in _Ready.
 */
using Godot;

public partial class Lobby : Control
{
	[Export] public LineEdit addressInput;
	[Export] public Button hostButton, joinButton, readyButton;
	[Export] public VBoxContainer playerList;
	[Export] public Label statusLabel;
	[Export] public Button backButton;

	private MultiplayerPeerManager _multiplayer;
	private GameAudioHandler gameAudioHandler;

	public override void _Ready()
	{
		Multiplayer.ServerDisconnected += OnServerDisconnected;

		// Verweis auf Autoloads
		gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");
		_multiplayer = GetNode<MultiplayerPeerManager>("/root/MultiplayerPeerManager");

		// Signale verbinden
		hostButton.Pressed += OnHostPressed;
		joinButton.Pressed += OnJoinPressed;
		readyButton.Pressed += OnReadyPressed;
		backButton.Pressed += OnBackPressed;
		
		// The autoload outlives this scene, so these four handlers must be removed in _ExitTree or
		// it would keep calling into a freed node.
		_multiplayer.PlayerUpdated += UpdatePlayerDisplay;
		_multiplayer.AllPlayersReady += OnAllReady;
		_multiplayer.LobbyClosed += OnLobbyClosed;
		_multiplayer.GameStarting += OnGameStarting;

		UpdateUIState(false);
	}

	private void UpdateUIState(bool connected)
	{
		// Wenn verbunden, verstecke Host/Join, zeige Ready. Wenn nicht, umgekehrt.
		hostButton.Visible = !connected;
		joinButton.Visible = !connected;
		addressInput.Visible = !connected;
		readyButton.Visible = connected;
	}

	private void OnHostPressed() 
	{
		// Success is judged afterwards by whether the multiplayer API now holds a peer. A null
		// peer means hosting failed, and the disconnected layout stays.
		_multiplayer.CreateLobby(9053);
		
		// Prüfung, ob der Host-Versuch tatsächlich funktioniert hat
		if (Multiplayer.MultiplayerPeer == null)
		{
			statusLabel.Text = "Fehler: Port bereits belegt. Nur ein Host erlaubt.";
			// Sound für Fehler
			gameAudioHandler.PlayUISFX("error"); 
		}
		else
		{
			// Bei Erfolg
			UpdateUIState(true);
			statusLabel.Text = "Hosting Lobby";
			gameAudioHandler.PlayUISFX("buttonclick"); 
		}
	}

	private void OnJoinPressed() 
	{
		// The layout switches to connected at once, without waiting for the connection to succeed,
		// and shows Joining until a manager signal updates the status.
		_multiplayer.JoinLobby(addressInput.Text, 9053);
		UpdateUIState(true);
		statusLabel.Text = "Joining...";
		gameAudioHandler.PlayUISFX("buttonclick"); // Standard-Klick
	}

	private void OnReadyPressed() 
	{
		if (Multiplayer.IsServer())
		{
			// The server is peer 1 itself, so it toggles its own id locally. A client asks peer 1
			// by RPC to toggle the client's id.
			_multiplayer.ToggleReady(Multiplayer.GetUniqueId());
		}
		else
		{
			_multiplayer.RpcId(1, nameof(MultiplayerPeerManager.ServerToggleReady), Multiplayer.GetUniqueId());
		}
		gameAudioHandler.PlayUISFX("buttonclick"); // Einmaliger Klicksound bleibt
	}

	private void OnBackPressed() 
	{
		// 1. Erst die Multiplayer-Logik (Lobby schließen oder verlassen)
		_multiplayer.LeaveLobby();
		
		// 2. Szene wechseln
		var sceneManager = (SceneManager)GetNode("/root/SceneManager");
		sceneManager.SwitchScene("MainMenu");
		
		// 3. UI-Status zurücksetzen (für den Fall, dass der Spieler im Hintergrund bleibt)
		UpdateUIState(false); 
		
		gameAudioHandler.PlayUISFX("buttonclick"); 
	}

	private void UpdatePlayerDisplay(long peerId)
	{
		// Update der Anzeige basierend auf dem Dictionary in MultiplayerPeerManager
		foreach (var child in playerList.GetChildren()) child.QueueFree();
		foreach (var player in _multiplayer.GetPlayers())
		{
			Label playerLabel = new Label();
			// When no name is stored, the peer id is used, so peer 1 shows as Player 1. The owner
			// and ready entries are cast directly and must be present.
			string name = player.Value.ContainsKey("name") ? (string)player.Value["name"] : $"Player {player.Key}";
			string owner = (bool)player.Value["owner"] ? "[Owner]" : "";
			string ready = (bool)player.Value["ready"] ? "[Ready]" : "[Not Ready]";
			playerLabel.Text = $"{name} {owner} {ready}";
			playerList.AddChild(playerLabel);
		}
	}

	// Fallback, wenn der Host das Spiel schließt
	private void OnServerDisconnected()
	{
		// The server has no host to lose, so this fires only on clients.
		GD.Print("Verbindung zum Host verloren. Lobby wird verlassen.");
		statusLabel.Text = "Host hat die Verbindung getrennt.";
		
		// Szene wechseln
		SceneManager sceneManager = (SceneManager)GetNode("/root/SceneManager");
		sceneManager.SwitchScene("MainMenu");
	}
	
	private void OnAllReady()
	{
		statusLabel.Text = "All players ready! Synchronizing... This happens only for the host";
	}

	private void OnGameStarting()
	{
		statusLabel.Text = "Starting game for all players...";
	}

	// Wenn der Host die Lobby schließt (z.B. er geht ins Hauptmenü)
	// dann fallbacke alle Spieler auf den Startzustand zurück.
	private void OnLobbyClosed()
	{
		// 1. UI-Status zurücksetzen (Buttons wieder anzeigen)
		UpdateUIState(false); 
		
		// 2. Status-Label aktualisieren
		statusLabel.Text = "Lobby closed by host";
		
		// 3. Spielerliste leeren (falls nicht schon von UpdatePlayerDisplay gemacht)
		foreach (var child in playerList.GetChildren()) child.QueueFree();
	}

	public override void _ExitTree()
	{
		// 1. Signale von UI-Events entfernen
		_multiplayer.PlayerUpdated -= UpdatePlayerDisplay;
		_multiplayer.AllPlayersReady -= OnAllReady;
		_multiplayer.LobbyClosed -= OnLobbyClosed;
		_multiplayer.GameStarting -= OnGameStarting;
		
		// 2. Multiplayer-Signale entfernen
		Multiplayer.ServerDisconnected -= OnServerDisconnected;
	}
}
