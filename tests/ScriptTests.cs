// Scripts that no scene of the game holds. Where a script is a node, the test (or a
// typed add) builds the few nodes Godot's editor would.
using Godot;

public class ScriptTests
{
	[Fact]
	public void CardResolverMarksTheQueuedCardsPlayedMovesThemToTheGraveyardAndSignals()
	{
		using var game = Game.Solo();
		var resolver = game.Get<CardResolver>("/root/Game/CardResolver");
		var cards = game.Get<PlayerCardManager>("/root/Game/PlayerCardManager");
		int signals = 0;
		resolver.CardsResolved += () => signals++;
		// The sequence holds exactly these two objects, so the graveyard check below can compare
		// them.
		var queued = new[] { CardData.FromDictionary(Game.Card("RockThrow").ToDictionary()), CardData.FromDictionary(Game.Card("TwinBolt").ToDictionary()) };
		cards.CardSequence = queued;

		long start = game.App.Frames;
		var resolving = resolver.ResolveCardSequence();
		// Cards are marked played before ResolveCardSequence returns its task, before any frame
		// passes.
		Assert.All(queued, card => Assert.True(card.IsPlayed));
		game.Until(() => resolving.IsCompleted);
		// Resolving two cards spans about 24 to 26 frames; Until steps the app until the task
		// completes.
		Assert.InRange(game.App.Frames - start, 24, 26);
		Assert.Equal(queued, cards.Graveyard);
		Assert.Empty(cards.CardSequence);
		Assert.Equal(1, signals);

		// With an empty sequence the call completes at once yet still raises CardsResolved, taking
		// the count to 2.
		Assert.True(resolver.ResolveCardSequence().IsCompleted);
		Assert.Equal(2, signals);
	}

	[Fact]
	public void TheHostsGenerateShowsOneNumberOnEveryPeer()
	{
		using var host = new Program();
		using var client = new Program();
		// The typed add builds CardGameScene on the host before the client joins.
		host.Type("press lobbyButton", "press hostButton", "add CardGameScene");
		host.TreeWith("Hosting Lobby");
		client.Type("press lobbyButton", "type addressInput 127.0.0.1", "press joinButton");
		client.TreeWith("Falcon");
		client.Type("add CardGameScene");
		// The client's button is disabled and shows no text.
		Assert.Contains("GenerateButton \"\" [disabled]", client.TreeWith("GenerateButton"));

		host.Type("press GenerateButton");
		string number = System.Text.RegularExpressions.Regex.Match(host.TreeWith("Synced Number"), "Synced Number: \\d{4}").Value;
		Assert.NotEmpty(number);
		// The client's InfoLabel shows the same whole text, so the host's four-digit number
		// reached it.
		Assert.Contains($"InfoLabel \"{number}\"", client.TreeWith("Synced Number"));
		Assert.DoesNotContain("GenerateButton \"\" [disabled]", host.Tree());
	}

	[Fact]
	public void APressOnACardsColliderDragsItSidewaysWithinTheScreen()
	{
		using var game = new Game();
		var manager = new CardManager();
		// The collider's 100 by 140 rectangle is centred on the card, spanning x 250 to 350 and y
		// 130 to 270.
		var card = new Node2D { Position = new Vector2(300, 200) };
		var area = new Area2D();
		area.AddChild(new CollisionShape2D { Shape = new RectangleShape2D { Size = new Vector2(100, 140) } });
		card.AddChild(area);
		manager.AddChild(card);
		game.Scene.AddChild(manager);

		// The press at (320, 250) falls inside the collider; the drag then follows the mouse's x
		// only, keeping y at 200.
		game.Run("mouse press 320 250", "mouse move 500 10");
		Assert.Equal(new Vector2(500, 200), card.Position);
		game.Run("mouse move -30 10");
		Assert.Equal(new Vector2(0, 200), card.Position);
		// The x is held within 0 to 1152.
		game.Run("mouse move 2000 10");
		Assert.Equal(new Vector2(1152, 200), card.Position);
		game.Run("mouse release 2000 10", "mouse move 600 10");
		Assert.Equal(new Vector2(1152, 200), card.Position);
		// After release, moves do nothing, and a press at (10, 10) misses the collider, now
		// spanning x 1102 to 1202, so no new drag starts.
		game.Run("mouse press 10 10", "mouse move 700 10");
		Assert.Equal(new Vector2(1152, 200), card.Position);
	}

	[Fact]
	public void CardPanelShowsACardHidesTheOtherCardsOnADragAndADropClearsEveryHand()
	{
		// The host runs as a Game so its nodes can be reached; the client is a separate Program.
		using var host = new Game();
		using var client = new Program();
		host.Run("press lobbyButton", "press hostButton");
		client.Type("press lobbyButton", "type addressInput 127.0.0.1", "press joinButton");
		var lobby = host.Get<MultiplayerPeerManager>("/root/MultiplayerPeerManager").GetPlayers();
		host.Until(() => lobby.Count == 2);
		client.Type("press readyButton");
		host.Until(() => lobby.Values.Any(p => (bool)p["ready"]));
		host.Run("press readyButton");
		host.Until(() => client.Tree().Contains("PlayerNameLabel \"Falcon\""));
		// The client's SpawnPlayer sends each player's data to the host too: it must land before the turn starts.
		var landed = DateTime.Now.AddSeconds(0.3);
		host.Until(() => DateTime.Now > landed);
		host.Run("press TurnPassButton");
		host.Until(() => client.Tree().Contains("CardsContainer\n        Card_"));

		var hand = host.Get<HBoxContainer>("/root/Game/PlayerCardManager/Hand/CardsContainer");
		// The panel's nodes are built by hand with the names and order SetCard fills; it is added
		// last to the hand.
		var panel = new CardUi { Name = "CardUi" };
		var info = new Control { Name = "CardInfoContainer" };
		var bottom = new Control { Name = "BottomContainer" };
		foreach (var label in new[] { "CardName", "Element", "Description" }) info.AddChild(new Label { Name = label });
		foreach (var label in new[] { "ArrowDirection", "Effect" }) bottom.AddChild(new Label { Name = label });
		info.AddChild(bottom);
		panel.AddChild(info);
		hand.AddChild(panel);
		var card = Game.Card("FireTornado");
		card.Direction = ArrowDirection.Right;
		panel.SetCard(card);
		// SetCard shows the display name, the element in capitals and the description, and draws a
		// right arrow as →.
		Assert.Equal(new[] { "Fire Tornado", "FIRE", card.CardEffectDescription }, info.GetChildren().OfType<Label>().Select(l => l.Text));
		Assert.Equal("→", bottom.GetNode<Label>("ArrowDirection").Text);
		Assert.Equal(card.Effects.ToString(), bottom.GetNode<Label>("Effect").Text);

		host.Run("drag CardUi Hand");
		// The drag hides the three dealt cards and leaves only the panel, the last child, visible.
		Assert.Equal(new[] { false, false, false, true }, hand.GetChildren().OfType<Control>().Select(c => c.Visible));
		// Dropping clears the hand on every peer; one more host step lets the host's hand empty
		// before the check.
		panel.OnDragDropped();
		host.Until(() => !client.Tree().Contains("CardsContainer\n        Card_"));
		host.App.Step();
		Assert.Empty(hand.GetChildren());
		Assert.True(card.IsPlayed);
	}

	[Fact]
	public void TheCardGlowFollowsTheClock()
	{
		using var game = Game.Solo();
		game.Run("press TurnPassButton");
		var glow = game.Get<Node>("/root/Game/PlayerCardManager/Hand/CardsContainer").GetChild<CardHandler>(0).CardFrontBackgroundEdge;
		var material = (ShaderMaterial)glow.Material;
		game.App.Step(30);
		float time = (float)material.GetShaderParameter("time");
		// The shader's time parameter is the engine clock in seconds times 3.
		Assert.Equal(Time.GetTicksMsec() / 1000f * 3, time, 0.01f);
		game.App.Step(30);
		// Thirty more steps add 1.5, half a second of clock at that factor.
		Assert.Equal(time + 1.5f, (float)material.GetShaderParameter("time"), 0.01f);
	}

	[Fact]
	public void CardRoundTripsThroughADictionaryAndDescribesItself()
	{
		using var game = new Game();
		var card = new Card { CardName = "Spark", CardElement = ElementType.AIR, CardEffectDescription = "Zaps.", Cost = 2, Price = 5, Direction = ArrowDirection.Left };
		card.Effects.Add(new RockThrow());
		card.Keywords.Add("quick");
		var copy = Card.FromDictionary(card.ToDictionary());
		Assert.Equal(card.ToString(), copy.ToString());
		// Price and keywords are not in ToString, so they are checked on their own.
		Assert.Equal((5, "quick"), (copy.Price, copy.Keywords[0]));
		Assert.IsType<RockThrow>(copy.Effects.Single());
		Assert.Equal("Spark [AIR]\nZaps.\nCost: 2\nArrow: Left", card.ToString());
		// GetCardInfo adds a Price line that ToString leaves out.
		Assert.Equal("Spark [AIR]\nZaps.\nCost: 2\nPrice: 5\nArrow: Left", card.GetCardInfo(card));
		Assert.Equal("Spark (Direction: Left) has been played.\n", CapturePlay(game, card));
	}

	private static string CapturePlay(Game game, Card card)
	{
		int start = game.Output.Length;
		card.PlayCard();
		return game.Output[start..];
	}

	[Fact]
	public void DeckAndHandEnumerateAndPrintTheirIds()
	{
		// Deck and hand enumerate their ids in the given order and print them joined by a comma
		// and space; a hand made with no ids is empty.
		Assert.Equal(new[] { 3, 1, 2 }, new PlayerDeck(new[] { 3, 1, 2 }));
		Assert.Equal("3, 1, 2", new PlayerDeck(new[] { 3, 1, 2 }).ToString());
		Assert.Equal(new[] { 7, 5 }, new PlayerHand(new[] { 7, 5 }));
		Assert.Equal("7, 5", new PlayerHand(new[] { 7, 5 }).ToString());
		Assert.Empty(new PlayerHand());
	}
}
