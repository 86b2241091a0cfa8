// Hosting, joining, readying up and leaving, between programs on this machine.
public class LobbyTests
{
	/// <summary>
	/// Starts a separate program, opens the lobby and hosts, then waits until its tree shows
	/// "Hosting Lobby".
	/// </summary>
	private static Program Host()
	{
		var host = new Program();
		host.Type("press lobbyButton", "press hostButton");
		host.TreeWith("Hosting Lobby");
		return host;
	}

	private static Program Join()
	{
		var client = new Program();
		client.Type("press lobbyButton", "type addressInput 127.0.0.1", "press joinButton");
		client.TreeWith("Joining...");
		return client;
	}

	[Fact]
	public void HostListsItselfAndASecondHostGetsThePortError()
	{
		using var host = Host();
		Assert.Contains("\"Falcon [Owner] [Not Ready]\"", host.Tree());
		Assert.DoesNotContain("hostButton", host.Tree());

		// A second program on the same machine tries to host on the port the first one holds.
		using var second = new Program();
		second.Type("press lobbyButton", "press hostButton");
		// The error text is checked word for word, in German as the game shows it.
		Assert.Contains("statusLabel \"Fehler: Port bereits belegt. Nur ein Host erlaubt.\"", second.TreeWith("Fehler"));
		Assert.Contains("[sound] res://assets/Audio/UI/error.wav", second.Output);
		Assert.Contains("hostButton", second.Tree());
	}

	[Fact]
	public void AJoiningPlayerShowsInBothLists()
	{
		using var host = Host();
		using var client = Join();
		Assert.Contains("\"Nova  [Not Ready]\"", host.TreeWith("Nova"));
		string clientTree = client.TreeWith("Nova");
		Assert.Contains("\"Falcon [Owner] [Not Ready]\"", clientTree);
		Assert.Contains("readyButton", clientTree);
	}

	[Fact]
	public void ReadyFlagsShowOnBothAndAllReadyStartsTheGameEverywhere()
	{
		using var host = Host();
		using var client = Join();
		host.TreeWith("Nova");
		client.Type("press readyButton");
		host.TreeWith("\"Nova  [Ready]\"");
		Assert.Contains("\"Falcon [Owner] [Not Ready]\"", client.TreeWith("\"Nova  [Ready]\""));
		host.Type("press readyButton");
		Assert.Contains("Game\n  GameManager", host.TreeWith("GameManager"));
		Assert.Contains("Game\n  GameManager", client.TreeWith("GameManager"));
	}

	[Fact]
	public void LeavingPlayersLeaveEveryListAndTheHostQuittingEndsTheLobby()
	{
		using var host = Host();
		using var client = Join();
		// Not under `using`: this third player is disposed by hand so that it quits halfway
		// through the test.
		var dropping = Join();
		client.TreeWith("Echo");
		dropping.Dispose();
		// Echo is the third player's name; it must leave both the host's list and the client's
		// list.
		Assert.Contains("Nova", host.TreeWith("Echo", present: false));
		Assert.Contains("Falcon", client.TreeWith("Echo", present: false));

		client.Type("press backButton");
		Assert.Contains("MainMenu\n  lobbyButton", client.TreeWith("lobbyButton"));
		Assert.Contains("Falcon", host.TreeWith("Nova", present: false));

		client.Type("press lobbyButton", "type addressInput 127.0.0.1", "press joinButton");
		client.TreeWith("Falcon");
		// The host quits while the client is in its lobby, which sends the client back to the main
		// menu.
		host.Dispose();
		Assert.Contains("MainMenu\n  lobbyButton", client.TreeWith("lobbyButton"));
		Assert.Contains("Verbindung zum Host verloren", client.Output);
	}
}
