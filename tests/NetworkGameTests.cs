// A game between two programs: every peer sees the same game.
using System.Text.RegularExpressions;

public class NetworkGameTests
{
	/// <summary>
	/// Finds the first line whose text after its indent starts with the given pattern and returns
	/// it trimmed, or an empty string when none matches; the name is used as a regex, so callers
	/// may pass one.
	/// </summary>
	private static string Line(string tree, string name) => Regex.Match(tree, $"^ *{name}.*$", RegexOptions.Multiline).Value.Trim();

	[Fact]
	public void ATwoPlayerTurnIsTheSameOnBothPrograms()
	{
		using var host = new Program();
		using var client = new Program();
		host.Type("press lobbyButton", "press hostButton");
		// The result is dropped: the call serves only to wait until the host's lobby shows.
		host.TreeWith("Hosting Lobby");
		client.Type("press lobbyButton", "type addressInput 127.0.0.1", "press joinButton");
		client.TreeWith("Falcon");
		client.Type("press readyButton");
		host.TreeWith("Nova  [Ready]");
		host.Type("press readyButton");

		// Each side waits for the other player's name label; the yellow font marks the local
		// player, Falcon on the host and Nova on the client.
		string hostTree = host.TreeWith("PlayerNameLabel \"Nova\"");
		string clientTree = client.TreeWith("PlayerNameLabel \"Falcon\"");
		Assert.Contains("at (200, 500)\n      PlayerIcon texture=res://assets/Art/Icons/PlayerIcons/character icon 1.png\n      PlayerNameLabel \"Falcon\" font_color=(1, 1, 0, 1)\n      HealthLabel \"30\"", hostTree);
		Assert.Contains("at (400, 500)\n      PlayerIcon texture=res://assets/Art/Icons/PlayerIcons/character icon 2.png\n      PlayerNameLabel \"Nova\"\n", hostTree);
		Assert.Contains("PlayerNameLabel \"Falcon\"\n", clientTree);
		Assert.Contains("PlayerNameLabel \"Nova\" font_color=(1, 1, 0, 1)", clientTree);

		// The client's SpawnPlayer sends each player's data to the host too: it must land before the turn starts.
		// The client's pass button asks the server to start the turn.
		Thread.Sleep(300);
		client.Type("press TurnPassButton");
		clientTree = client.TreeWith("GameStateLabel \"Player Draft\"");
		Assert.Contains("BossCardZone\n        Boss_", clientTree);
		Assert.Contains("currentTurnLabel \"Falcon's Turn\"", clientTree);

		// The host's hover and see-all toggle reach the client, which shows the button on and the
		// first card raised and scaled by 1.05.
		host.Type("hover CardsContainer#0/CardTexture", "press AllSeeCardsButton");
		clientTree = client.TreeWith("AllSeeCardsButton \"See All Cards\" [on]");
		Assert.Matches("CardsContainer\n        Card_[^\n]* z=2 scale=\\(1.05, 1.05\\)\n", clientTree);

		// It is Falcon's turn, so the client's drag is refused; the host's drag then plays a card
		// and hands the turn to Nova.
		client.Type("drag CardsContainer#0 CardSequenceHBox");
		client.WaitFor("did not start a drag");
		host.Type("drag CardsContainer#0 CardSequenceHBox");
		clientTree = client.TreeWith("currentTurnLabel \"Nova's Turn\"");
		string played = Regex.Match(host.Tree(), "CardSequenceHBox\n +(Card_[^\n]*)").Groups[1].Value;
		Assert.Contains($"CardSequenceHBox\n        {played}", clientTree);

		// After Nova plays, both sides show a boss sequence and nonzero element counts, and the
		// turn returns to Falcon.
		client.Type("drag CardsContainer#0 CardSequenceHBox");
		host.TreeWith("BossSeq_");
		client.TreeWith("BossSeq_");
		client.TreeMatching("(air|fire|earth|water)Label \"[1-9]");
		hostTree = host.TreeWith("currentTurnLabel \"Falcon's Turn\"");
		clientTree = client.TreeWith("currentTurnLabel \"Falcon's Turn\"");
		// Boss health, element counts, the first player's line and player health must read the
		// same on both peers.
		foreach (var line in new[] { "HealthLabel \"\\d+/100\"", "airLabel", "Player_1", "HealthLabel \"\\d+\"" })
			Assert.Equal(Line(hostTree, line), Line(clientTree, line));
		Assert.Equal(Regex.Matches(hostTree, "HealthLabel.*").Select(m => m.Value), Regex.Matches(clientTree, "HealthLabel.*").Select(m => m.Value));
	}
}
