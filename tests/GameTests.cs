// A game hosted alone, on one program.
using Godot;

public class GameTests
{
	/// <summary>
	/// The PlayerCardManager of the running game, looked up fresh on each call.
	/// </summary>
	private static PlayerCardManager Cards(Game game) => game.Get<PlayerCardManager>("/root/Game/PlayerCardManager");

	/// <summary>
	/// Nodes queued for deletion are still children until freed, so this keeps only the cards that
	/// are still shown.
	/// </summary>
	private static CardHandler[] Children(Node node) => node.GetChildren().OfType<CardHandler>().Where(c => !c.IsQueuedForDeletion()).ToArray();

	// The server's deal of a hand and a boss card, chosen so that resolving them leaves the sequence
	// and the piles alone.
	private static void DealPlainCards(Game game)
	{
		// SyncCards takes the cards as dictionaries, the same form Resolve hands to
		// SetCardInSequence.
		Cards(game).SyncCards(new() { Game.Card("RockThrow").ToDictionary(), Game.Card("TwinBolt").ToDictionary(), Game.Card("OpeningBlow").ToDictionary() });
		game.Get<BossCardManager>("/root/Game/BossCardManager").ShowCard(Game.Card("SwingingCleave"));
		// One frame is stepped after the deal, before any test reads the hand or the boss zone.
		game.App.Step();
	}

	[Fact]
	public void PassButtonRunsEveryPhaseAndTheTurnWrapsToTheNextDraft()
	{
		using var game = Game.Solo();
		var label = game.Get<Label>("/root/Game/TurnManager/GameStateLabel");
		var pass = game.Get<TurnPassButton>("/root/Game/TurnPassButton");
		var phases = new List<GameState.GameStates>();
		// The handler gets the state as a value that must be cast back to GameStates.
		TurnManager.Instance.PhaseStarted += state => phases.Add((GameState.GameStates)state);

		game.Run("press TurnPassButton");
		Assert.Equal("Player Draft", label.Text);
		// Each finished phase is announced once, the phases it ran into first.
		Assert.Equal(new[] { GameState.GameStates.BossCardReveal, GameState.GameStates.TurnStart }, phases);
		// The pass button stays disabled through the draft; only the drag below moves the turn on.
		Assert.True(pass.Disabled);
		game.Run("drag CardsContainer#0 CardSequenceHBox");
		// A new hand of three means the turn has gone through cleanup and reached the next draft.
		game.Until(() => Children(Cards(game).CardsContainer).Length == 3);
		Assert.Equal("Player Draft", label.Text);

		// UpdateGameState prints the phase it leaves and the phase it enters.
		var names = Enum.GetNames<GameState.GameStates>();
		// Only the printed lines that are exactly a phase name are kept, taken as left and entered
		// phases in turn.
		var printed = game.Output.Split('\n').Where(names.Contains).ToList();
		// Odd positions are the entered phases: with pairs (left, entered), indices 1, 3, 5 and so
		// on.
		var entered = printed.Where((_, i) => i % 2 == 1);
		// Every phase in enum order, then the first three again, shows that the turn wrapped
		// around.
		Assert.Equal(names.Concat(names[..3]), entered);
	}

	[Fact]
	public void DeckHoldsEveryPlayerCardDrawsThreeAndRefillsFromTheGraveyard()
	{
		using var game = Game.Solo();
		var deck = game.Get<Deck>("/root/Game/Deck");
		// One resource file per player card; the deck must hold each of them at least once.
		var files = Directory.GetFiles(Path.Combine(Game.Root, "assets/Cards/PlayerCardResources"));
		Assert.Equal(files.Length, deck.Cards.Select(c => c.CardName).Distinct().Count());
		Assert.Equal(30, deck.CardsRemaining);

		Assert.Equal(3, deck.DrawCards(3).Count);
		Assert.Equal(27, deck.CardsRemaining);
		// Worked numbers: 30 − 3 = 27, then 26 more leave 1 in the deck.
		var drawn = deck.DrawCards(26);
		foreach (var card in drawn.Take(4)) Cards(game).SetToGraveyard(card);
		// With 1 card left and 4 in the graveyard, the draw refills to 5 and takes 3, leaving 2
		// and an empty graveyard.
		var refilled = deck.DrawCards(3);
		Assert.Equal(3, refilled.Count);
		Assert.Equal(2, deck.CardsRemaining);
		Assert.Empty(Cards(game).Graveyard);
	}

	[Fact]
	public void TheCurrentPlayerDragsOneCardAndTheOtherTwoGoToTheGraveyardOnce()
	{
		using var game = Game.Solo();
		var cards = Cards(game);
		// See All Cards, off before the first turn, hides the hand; a hidden card takes no drag.
		game.Run("press AllSeeCardsButton", "press AllSeeCardsButton", "press TurnPassButton");
		Assert.Contains("is hidden", game.Run("drag CardsContainer#0 CardSequenceHBox"));
		Assert.Empty(cards.CardSequenceHBox.GetChildren());
		// Toggled on and off again, so the drag below is made by the current player with See All
		// Cards off.
		game.Run("press AllSeeCardsButton", "press AllSeeCardsButton");
		Assert.Equal(3, Children(cards.CardsContainer).Length);
		Assert.Equal("Falcon's Turn", game.Get<Label>("/root/Game/TurnManager/currentTurnLabel").Text);

		DealPlainCards(game);
		var hand = Children(cards.CardsContainer);
		game.Run("drag CardsContainer#1 CardSequenceHBox");
		// Only player cards are compared, because the boss card is in the sequence as well.
		Assert.Equal(new[] { hand[1].CardData }, cards.CardSequence.Where(c => c.CardType == CardType.PLAYER));
		Assert.Same(GameManager.Instance.Players[1], hand[1].CardData.Player);
		// The two cards not dragged go to the graveyard in hand order; a count of 2 shows each was
		// added only once.
		Assert.Equal(new[] { hand[0].CardData.CardName, hand[2].CardData.CardName }, Children(cards.GraveyardNode).Select(c => c.CardData.CardName));
		Assert.Equal(2, cards.Graveyard.Count);
		Assert.Empty(Children(cards.CardsContainer));
		Assert.NotEqual(GameState.GameStates.PlayerDraft, TurnManager.Instance._currentState);
	}

	[Fact]
	public void ACardDroppedBetweenTwoCardsOfTheSequenceLandsBetweenThem()
	{
		using var game = Game.Solo();
		// The turn is given to player 1 directly, without the pass button, so the drags are
		// accepted.
		GameManager.Instance.Players[1].CurrentPlayerState = PlayerState.State.IsMyTurn;
		// Cards are 150 wide: the first two drops sit at 0 and 150, and x 160 lies between their middles.
		foreach (var (card, x) in new[] { ("RockThrow", ""), ("TwinBolt", ""), ("OpeningBlow", " 160") })
		{
			Cards(game).SyncCards(new() { Game.Card(card).ToDictionary() });
			// The optional suffix is the x of the drop inside the sequence.
			game.Run("drag CardsContainer#0 CardSequenceHBox" + x);
		}
		Assert.Equal(new[] { "Rock Throw", "Opening Blow", "Twin Bolt" }, Children(Cards(game).CardSequenceHBox).Select(c => c.CardData.CardName));
	}

	[Fact]
	public void TheBossShowsACardOfItsStageAndInsertsItIntoTheSequence()
	{
		using var game = Game.Solo();
		game.Run("press TurnPassButton");
		var bossCard = Children(game.Get<Node>("/root/Game/PlayerCardManager/BossCardPanel/BossCardZone")).Single().CardData;
		// The first boss card shown is a boss card of stage 1.
		Assert.Equal((CardType.BOSS, 1), (bossCard.CardType, bossCard.BossStage));

		DealPlainCards(game);
		bossCard = Children(game.Get<Node>("/root/Game/PlayerCardManager/BossCardPanel/BossCardZone")).Single().CardData;
		game.Run("drag CardsContainer#0 CardSequenceHBox");
		Assert.Contains(bossCard, Cards(game).CardSequence);
		// The boss card's node in the sequence is named "BossSeq_" followed by the card name.
		Assert.Contains(Children(Cards(game).CardSequenceHBox), c => c.Name == "BossSeq_" + bossCard.CardName);

		var boss = GameManager.Instance.Boss;
		// This leaves the boss at exactly 50: twenty draws there are all stage 1, and at 49 all
		// are stage 2.
		boss.TakeDamage(boss.CurrentHealth - 50);
		Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(1, boss.PlayCard().BossStage));
		boss.TakeDamage(1);
		Assert.All(Enumerable.Range(0, 20), _ => Assert.Equal(2, boss.PlayCard().BossStage));
	}

	[Fact]
	public void ResolvingACardAddsItsElementAppliesItsEffectAndPopsIt()
	{
		using var game = Game.Solo();
		// Worked numbers: earth 1 + 2 = 3, water 1, and only Rock Throw's 5 damage, so boss 95.
		game.Resolve("RockThrow", "MudPath");
		var gameManager = GameManager.Instance;
		Assert.Equal((0, 0, 3, 1), (gameManager.airElementNumber, gameManager.fireElementNumber, gameManager.earthElementNumber, gameManager.waterElementNumber));
		Assert.Equal("3", gameManager.earthLabel.Text);
		Assert.Equal(3, gameManager.EarthProgressBar.Value);
		Assert.Equal(95, gameManager.Boss.CurrentHealth);
		// After resolving, each card still shown plays the PopCard animation.
		Assert.All(Children(Cards(game).CardSequenceHBox), c => Assert.Equal("PopCard", c.CardAnimationPlayer.CurrentAnimation));
	}

	[Fact]
	public void CleanupEmptiesTheSequenceIntoTheGraveyardClearsThePoolsAndStartsTheNextTurn()
	{
		using var game = Game.Solo();
		game.Run("press TurnPassButton");
		DealPlainCards(game);
		var played = Children(Cards(game).CardsContainer)[0].CardData.CardName;
		game.Run("drag CardsContainer#0 CardSequenceHBox");
		// Waiting for a new hand of three waits out resolving and cleanup.
		game.Until(() => Children(Cards(game).CardsContainer).Length == 3);
		Assert.Empty(Cards(game).CardSequenceHBox.GetChildren());
		var graveyard = Children(Cards(game).GraveyardNode);
		// Three cards: the one dragged and the two left in the hand; the boss card is not added to
		// the graveyard.
		Assert.Equal(3, graveyard.Length);
		Assert.Contains(played, graveyard.Select(c => (string)c.Name));
		Assert.DoesNotContain(graveyard, c => c.CardData.CardType == CardType.BOSS);
		Assert.Equal("0", GameManager.Instance.fireLabel.Text);
		Assert.Equal(0, GameManager.Instance.airElementNumber + GameManager.Instance.fireElementNumber + GameManager.Instance.earthElementNumber + GameManager.Instance.waterElementNumber);
	}

	[Fact]
	public void TheBossAtZeroShowsVictoryAndTheMenuButtonReturnsUnpaused()
	{
		using var game = Game.Solo();
		// 100 damage from full health brings the boss to 0; one frame is stepped before the tree
		// is read.
		GameManager.Instance.Boss.TakeDamage(100);
		game.App.Step();
		string output = game.Run("tree");
		Assert.Contains("TitleLabel \"Victory!\"", output);
		Assert.Contains("[sound] res://assets/Audio/Music/victory.wav", game.Output);
		Assert.True(game.App.Tree.Paused);
		game.Run("press MenuButton");
		Assert.Equal("MainMenu", (string)game.Scene.Name);
		Assert.False(game.App.Tree.Paused);
	}

	[Fact]
	public void AllPlayersDeadShowsDefeat()
	{
		using var game = Game.Solo();
		var player = GameManager.Instance.Players[1];
		// 29 damage leaves the player at 1 and still alive; the last point of damage kills them.
		player.Damage(29);
		Assert.DoesNotContain("You Failed", game.Run("tree"));
		player.Damage(1);
		Assert.Equal(PlayerState.State.Dead, player.CurrentPlayerState);
		Assert.Contains("TitleLabel \"You Failed\"", game.Run("tree"));
		Assert.Contains("[sound] res://assets/Audio/Music/defeat.wav", game.Output);
	}

	[Fact]
	public void SeeAllCardsShowsTheHandOrLeavesItToTheCurrentPlayer()
	{
		using var game = Game.Solo();
		var hand = Cards(game).CardsContainer;
		game.Run("press AllSeeCardsButton");
		Assert.True(hand.Visible);
		game.Run("press AllSeeCardsButton");
		Assert.False(hand.Visible);
		// Once the turn has started, See All Cards pressed on and then off leaves the hand visible
		// to the current player.
		game.Run("press TurnPassButton", "press AllSeeCardsButton", "press AllSeeCardsButton");
		Assert.True(hand.Visible);
	}

	[Fact]
	public void TheHoveredCardOfTheCurrentPlayerGrowsAndRises()
	{
		using var game = Game.Solo();
		game.Run("press TurnPassButton", "hover CardsContainer#1/CardTexture");
		var hand = Children(Cards(game).CardsContainer);
		// The hovered card grows to 1.05 and rises to z 2; moving the hover away sets it back to
		// scale 1 and z 1.
		Assert.Equal((new Vector2(1.05f, 1.05f), 2), (hand[1].Scale, hand[1].ZIndex));
		Assert.Equal(Vector2.One, hand[0].Scale);
		game.Run("hover CardsContainer#0/CardTexture");
		Assert.Equal((Vector2.One, 1), (hand[1].Scale, hand[1].ZIndex));
		Assert.Equal(new Vector2(1.05f, 1.05f), hand[0].Scale);
	}
}
