// Each card effect, resolved on a sequence made for it in a game hosted alone
// (the boss at 100, the one player at 30, the pools empty). Every card adds one of its element to
// the pools as it resolves.
using Godot;

public class EffectTests
{
	/// <summary>
	/// Play hosts a fresh solo game for each call, lets `before` change it, resolves the
	/// space-separated card file names, and returns one line. The line holds boss health, player 1
	/// health, the air, fire, earth and water pools in that order, then after " | " the names left
	/// in the manager's CardSequence; `using` disposes the game only after that line is built.
	/// </summary>
	private static string Play(string cards, Action<Game> before = null)
	{
		using var game = Game.Solo();
		// `before` runs once the Game scene exists, so it can reach GameManager.Instance and the
		// nodes under /root/Game before anything resolves.
		before?.Invoke(game);
		game.Resolve(cards.Split(' '));
		var gm = GameManager.Instance;
		// The names come from CardSequence, not from the shown nodes, so a card absent from it
		// after resolving, like Life Steal after Fireball, is absent from the expected text as
		// well.
		var sequence = game.Get<PlayerCardManager>("/root/Game/PlayerCardManager").CardSequence.Select(c => c.CardName);
		// Players is looked up with key 1 for the hosting player; CardsForTwoPlayers puts a second
		// one under key 2.
		return $"boss {gm.Boss.CurrentHealth} player {gm.Players[1].Health} pools {gm.airElementNumber} {gm.fireElementNumber} {gm.earthElementNumber} {gm.waterElementNumber} | {string.Join(", ", sequence)}";
	}

	/// <summary>
	/// A worked case: "RockThrow" alone takes the boss from 100 to 95 and puts 1 in the earth pool,
	/// so Rock Throw deals 5 and adds one earth.
	/// </summary>
	[Theory]
	[InlineData("RockThrow", "boss 95 player 30 pools 0 0 1 0 | Rock Throw")]
	[InlineData("TwinBolt", "boss 96 player 30 pools 1 0 0 0 | Twin Bolt")]
	[InlineData("OpeningBlow LifeSteal OpeningBlow", "boss 92 player 30 pools 2 0 0 1 | Opening Blow, Life Steal, Opening Blow")]
	[InlineData("LifeSteal CowardSlash LifeSteal", "boss 92 player 30 pools 1 0 0 2 | Life Steal, Coward Slash, Life Steal")]
	[InlineData("LifeSteal LifeSteal StrengthInNumbers", "boss 97 player 30 pools 0 0 1 2 | Life Steal, Life Steal, Strength In Numbers")]
	[InlineData("LifeSteal LifeSteal WeightOfThePast", "boss 96 player 30 pools 0 0 1 2 | Life Steal, Life Steal, Weight Of The Past")]
	[InlineData("LifeSteal LivingWaters LifeSteal", "boss 92 player 30 pools 0 0 0 3 | Life Steal, Living Waters, Life Steal")]
	[InlineData("LifeSteal RagingRiver", "boss 96 player 30 pools 0 0 0 2 | Life Steal, Raging River")]
	[InlineData("LifeSteal LifeSteal LifeSteal GreedyPlay", "boss 96 player 30 pools 0 0 1 3 | Life Steal, Life Steal, Life Steal, Greedy Play")]
	[InlineData("Fireball LifeSteal", "boss 90 player 30 pools 0 1 0 0 | Fireball")]
	[InlineData("Fireball ChainReaction", "boss 78 player 30 pools 0 1 0 0 | Fireball")]
	public void DamageToTheBoss(string cards, string result) => Assert.Equal(result, Play(cards));

	/// <summary>
	/// Each modifier is read against Rock Throw's plain 5: Frenzy before it gives 93 (7 damage),
	/// Helping Hand gives 91 (9), Healing Blade gives 90 (10), and each modifier adds its own
	/// element as well.
	/// </summary>
	[Theory]
	[InlineData("Frenzy RockThrow", "boss 93 player 30 pools 0 1 1 0 | Frenzy, Rock Throw")]
	[InlineData("HelpingHand RockThrow", "boss 91 player 30 pools 0 0 2 0 | Helping Hand, Rock Throw")]
	[InlineData("HealingBlade RockThrow", "boss 90 player 30 pools 0 0 1 1 | Healing Blade, Rock Throw")]
	public void ModifiersOfLaterCards(string cards, string result) => Assert.Equal(result, Play(cards));

	/// <summary>
	/// Health is not held at 30 here: Twin Grace reaches 42, and Phoenix Feather heals nothing
	/// after two Life Steals but 25 after three.
	/// </summary>
	[Theory]
	[InlineData("HealingHand", "boss 100 player 33 pools 0 0 0 1 | Healing Hand")]
	[InlineData("HealingPotion", "boss 100 player 38 pools 0 0 0 1 | Healing Potion")]
	[InlineData("Rejoice", "boss 100 player 36 pools 1 0 0 0 | Rejoice")]
	[InlineData("TwinGrace", "boss 100 player 42 pools 0 0 0 1 | Twin Grace")]
	[InlineData("LifeSteal LifeSteal PhoenixFeather", "boss 100 player 30 pools 0 1 0 2 | Life Steal, Life Steal, Phoenix Feather")]
	[InlineData("LifeSteal LifeSteal LifeSteal PhoenixFeather", "boss 100 player 55 pools 0 1 0 3 | Life Steal, Life Steal, Life Steal, Phoenix Feather")]
	[InlineData("LifeSteal LifeSteal LifeSteal LifeSteal PhilosophersStone", "boss 100 player 30 pools 0 0 0 0 | Life Steal, Life Steal, Life Steal, Life Steal, Philosophers Stone")]
	[InlineData("Fireball SelfSacrifice", "boss 90 player 35 pools 0 1 0 0 | Fireball")]
	[InlineData("LifeSteal", "boss 100 player 30 pools 0 0 0 1 | Life Steal")]
	public void Healing(string cards, string result) => Assert.Equal(result, Play(cards));

	/// <summary>
	/// Elementalist's Strike and Chalice of Rejuvenation leave every pool at 0 even after Life
	/// Steal has added one water.
	/// </summary>
	[Theory]
	[InlineData("FireTornado", "boss 100 player 30 pools 1 2 0 0 | Fire Tornado")]
	[InlineData("MudPath", "boss 100 player 30 pools 0 0 2 1 | Mud Path")]
	[InlineData("LifeSteal LifeSteal MultiplicationMiracle", "boss 100 player 30 pools 1 0 0 4 | Life Steal, Life Steal, Multiplication Miracle")]
	[InlineData("LifeSteal ElementalistsStrike", "boss 94 player 30 pools 0 0 0 0 | Life Steal, Elementalists Strike")]
	[InlineData("LifeSteal ChaliceOfRejuvenation", "boss 96 player 30 pools 0 0 0 0 | Life Steal, Chalice Of Rejuvenation")]
	public void ElementPools(string cards, string result) => Assert.Equal(result, Play(cards));

	[Fact]
	public void FutureSightPutsTheLastCardOfTheDeckAfterIt()
	{
		// The deck GameManager draws from, with its Life Steal put last.
		Deck deck = null;
		// `before` runs inside Play and stores the deck, so the checks after Play can read the
		// same Deck that GameManager draws from.
		Assert.Equal("boss 100 player 30 pools 1 0 0 1 | Future Sight, Life Steal", Play("FutureSight", _ =>
		{
			// Single() throws unless GameManager has exactly one Deck child.
			deck = GameManager.Instance.GetChildren().OfType<Deck>().Single();
			var lifeSteal = deck.Cards.Single(c => c.CardName == "Life Steal");
			deck.Cards.Remove(lifeSteal);
			deck.Cards.Add(lifeSteal);
		}));
		// These checks run after Play has disposed the game; they go through the stored deck and
		// the static CardSequenceHBox.Instance, whose children are named by card name.
		Assert.DoesNotContain(deck.Cards, c => c.CardName == "Life Steal");
		Assert.Equal(new[] { "Future Sight", "Life Steal" }, CardSequenceHBox.Instance.GetChildren().Select(c => (string)c.Name));
	}

	[Fact]
	public void TimeMachineTakesACardFromTheGraveyardIntoTheSequence()
	{
		PlayerCardManager cards = null;
		Assert.Equal("boss 100 player 30 pools 1 0 0 1 | Time Machine, Life Steal",
			Play("TimeMachine", game => (cards = game.Get<PlayerCardManager>("/root/Game/PlayerCardManager")).SetToGraveyard(Game.Card("LifeSteal"))));
		// An empty graveyard afterwards shows the card was moved, not copied.
		Assert.Empty(cards.Graveyard);
		Assert.Equal(new[] { "Time Machine", "Life Steal" }, CardSequenceHBox.Instance.GetChildren().Select(c => (string)c.Name));
	}

	/// <summary>
	/// In the first case the Life Steal before Sleight of Hand ends up after it; in the second,
	/// nothing comes before it, the order stays, and the boss takes 4 × 5 = 20 from the Rock
	/// Throws, leaving 80.
	/// </summary>
	[Theory]
	[InlineData("LifeSteal SleightOfHand RockThrow", "boss 95 player 30 pools 1 0 1 1 | Sleight Of Hand, Life Steal, Rock Throw")]
	[InlineData("SleightOfHand RockThrow RockThrow RockThrow RockThrow", "boss 80 player 30 pools 1 0 4 0 | Sleight Of Hand, Rock Throw, Rock Throw, Rock Throw, Rock Throw")]
	public void SleightOfHandMovesACardFromBeforeItToAfterIt(string cards, string result) => Assert.Equal(result, Play(cards));

	// The sequence shown holds the cards that resolved, in their order; Breakthrough's place is random.
	[Theory]
	[InlineData("Breakthrough LifeSteal LifeSteal", "Breakthrough, Life Steal, Life Steal")]
	[InlineData("LifeSteal Landslide2 RockThrow", "Rock Throw, Life Steal, Landslide II")]
	[InlineData("DestructiveForce2 RockThrow TwinBolt OpeningBlow", "Destructive Force II, Opening Blow")]
	public void CardsThatMoveOrDestroyCardsShowTheSequenceThatResolved(string cards, string sequence)
	{
		// The part after " | " is the list of names that Play read from CardSequence.
		string resolved = Play(cards).Split(" | ")[1];
		// Cards queued for deletion stay children until they are freed, so they are skipped to
		// count only the cards still shown.
		var shown = CardSequenceHBox.Instance.GetChildren().OfType<CardHandler>().Where(c => !c.IsQueuedForDeletion()).Select(c => c.CardData.CardName);
		Assert.Equal(resolved, string.Join(", ", shown));
		// Both lists are sorted before comparing, so Breakthrough's random place cannot fail the
		// test while the same cards must still be there.
		Assert.Equal(sequence.Split(", ").Order(), resolved.Split(", ").Order());
	}

	/// <summary>
	/// Health is not held at zero: After You, Collateral Blast and Guillotine together take the
	/// player from 30 to -89.
	/// </summary>
	[Theory]
	[InlineData("AfterYou", "boss 100 player 20 pools 0 0 0 0 | After You")]
	[InlineData("CollateralBlast", "boss 100 player 20 pools 0 0 0 0 | Collateral Blast")]
	[InlineData("CrushingWeight", "boss 100 player 12 pools 0 0 0 0 | Crushing Weight")]
	[InlineData("DestructiveForce RockThrow TwinBolt", "boss 96 player 26 pools 1 0 0 0 | Destructive Force, Twin Bolt")]
	[InlineData("DestructiveForce2 RockThrow TwinBolt OpeningBlow", "boss 100 player 30 pools 1 0 0 0 | Destructive Force II, Opening Blow")]
	[InlineData("LifeSteal LifeSteal FuriousScream", "boss 100 player 26 pools 0 0 0 2 | Life Steal, Life Steal, Furious Scream")]
	[InlineData("LifeSteal LifeSteal FuriousScream2", "boss 100 player 24 pools 0 0 0 2 | Life Steal, Life Steal, Furious Scream II")]
	[InlineData("AfterYou CollateralBlast Guillotine", "boss 100 player -89 pools 0 0 0 0 | After You, Collateral Blast, Guillotine")]
	[InlineData("RockThrow ImpactStrike TwinBolt", "boss 91 player 18 pools 1 0 1 0 | Rock Throw, Impact Strike, Twin Bolt")]
	[InlineData("Landslide LifeSteal", "boss 100 player 26 pools 0 0 0 1 | Landslide, Life Steal")]
	[InlineData("LifeSteal Landslide2 RockThrow", "boss 100 player 22 pools 0 0 0 1 | Rock Throw, Life Steal, Landslide II")]
	[InlineData("PredatorsStrike", "boss 100 player 21 pools 0 0 0 0 | Predators Strike")]
	[InlineData("RampagingAttack LifeSteal LifeSteal", "boss 100 player 24 pools 0 0 0 2 | Rampaging Attack, Life Steal, Life Steal")]
	[InlineData("LifeSteal RampagingAttack2", "boss 100 player 27 pools 0 0 0 1 | Life Steal, Rampaging Attack II")]
	[InlineData("ShockWave", "boss 100 player 30 pools 0 0 0 0 | Shock Wave")]
	[InlineData("SoulLeech", "boss 100 player 30 pools 0 0 0 0 | Soul Leech")]
	[InlineData("SwingingCleave", "boss 100 player 27 pools 0 0 0 0 | Swinging Cleave")]
	[InlineData("SwingingCleave2", "boss 100 player 25 pools 0 0 0 0 | Swinging Cleave II")]
	[InlineData("RockThrow TailWhip TwinBolt", "boss 95 player 23 pools 0 0 1 0 | Tail Whip")]
	[InlineData("TwinStrike", "boss 100 player 23 pools 0 0 0 0 | Twin Strike")]
	[InlineData("LifeSteal LifeSteal VengefulBlow", "boss 100 player 28 pools 0 0 0 2 | Life Steal, Life Steal, Vengeful Blow")]
	public void BossCardsOnThePlayers(string cards, string result) => Assert.Equal(result, Play(cards));

	/// <summary>
	/// HandleRiskDecision(20) runs before resolving; with that value Uncontrollable Rage takes 3
	/// from the player, 30 to 27.
	/// </summary>
	[Fact]
	public void UncontrollableRageHitsWithAShareOfTheBossRage() =>
		Assert.Equal("boss 100 player 27 pools 0 0 0 0 | Uncontrollable Rage", Play("UncontrollableRage", _ => GameManager.Instance.Boss.HandleRiskDecision(20)));

	// With a second player, dead at 0 health.
	[Theory]
	[InlineData("TwinStrike2", 30, "boss 100 player 24 pools 0 0 0 0 | Twin Strike II | 24 IsWaiting")]
	[InlineData("TwinGrace TwinGrace TwinGrace TwinGrace", 30, "boss 100 player 54 pools 0 0 0 4 | Twin Grace, Twin Grace, Twin Grace, Twin Grace | 54 IsWaiting")]
	[InlineData("LifeSteal LifeSteal LifeSteal LifeSteal PhilosophersStone", 0, "boss 100 player 30 pools 0 0 0 0 | Life Steal, Life Steal, Life Steal, Life Steal, Philosophers Stone | 12 IsWaiting")]
	public void CardsForTwoPlayers(string cards, int health, string result)
	{
		// Stored by `before`, so the last assert can read the second player after Play returns.
		Player second = null;
		string played = Play(cards, _ =>
		{
			// The second player comes from GameManager's own PlayerScene, then gets a state that
			// matches its health: IsWaiting above 0, Dead at 0.
			second = GameManager.Instance.PlayerScene.Instantiate<Player>();
			second.PlayerStateResource = new PlayerState { CurrentState = health > 0 ? PlayerState.State.IsWaiting : PlayerState.State.Dead };
			second.Health = health;
			GameManager.Instance.AddChild(second);
			// Registered under key 2 next to the hosting player under key 1, so cards that reach
			// every player find it.
			GameManager.Instance.Players[2] = second;
		});
		// For example, Twin Strike II takes 6 from both players, 30 to 24 each, and Philosopher's
		// Stone brings the dead second player from 0 to 12 and IsWaiting.
		Assert.Equal(result, $"{played} | {second.Health} {second.CurrentPlayerState}");
	}
}
