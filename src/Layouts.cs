/*
 * The game's scenes, built in code and registered by SceneManager under the paths the code loads
 * them by. Each holds just the nodes the scripts look up by path or point at with an export, and
 * the labels that show a result to the player.
 */
using Godot;

public static class Layouts
{
	/// <summary>
	/// Builds and packs each scene once. The card template and player scenes are packed first
	/// because Game stores them in its managers' exports, so the Game scene refers to those same
	/// PackedScene objects.
	/// </summary>
	public static PackedScene[] Register()
	{
		var cardTemplate = Pack("res://assets/Cards/CardTemplateScene/CardTemplate.tscn", CardTemplate());
		var playerScene = Pack("res://scenes/Player.tscn", Player());
		return new[]
		{
			Pack("res://scenes/MainMenu.tscn", MainMenu()), Pack("res://scenes/Options.tscn", Options()),
			Pack("res://scenes/Lobby.tscn", Lobby()), cardTemplate, playerScene,
			Pack("res://scenes/Game.tscn", Game(cardTemplate, playerScene)),
		};
	}

	/// <summary>
	/// Packs a node tree built in code into a scene and gives it a resource path. The packed scene
	/// keeps its own copy of the tree's state, so the built nodes are only a template and are freed
	/// afterward.
	/// </summary>
	private static PackedScene Pack(string path, Node root)
	{
		// PackedScene.Pack saves only nodes owned by the root, so every descendant gets the root
		// as its owner first. Without this the scene would hold the root alone.
		SetOwner(root, root);
		var scene = new PackedScene();
		scene.Pack(root);
		// TakeOverPath puts the scene into the resource cache under this path, so a later load or
		// ChangeSceneToFile with that path gets this scene from the cache.
		scene.TakeOverPath(path);
		root.QueueFree();
		return scene;
	}

	/// <summary>
	/// Walks the tree depth first and sets the owner on descendants only; the node passed in as
	/// owner is never made its own owner.
	/// </summary>
	private static void SetOwner(Node node, Node owner)
	{
		foreach (var child in node.GetChildren())
		{
			child.Owner = owner;
			SetOwner(child, owner);
		}
	}

	/// <summary>
	/// Names the node before adding it, so it sits under exactly this name and path lookups match.
	/// It returns the node with its own type so the caller can store it straight into an export.
	/// </summary>
	private static T Add<T>(Node parent, string name, T node) where T : Node
	{
		node.Name = name;
		parent.AddChild(node);
		return node;
	}

	private static Node MainMenu()
	{
		var menu = new MainMenu { Name = "MainMenu" };
		menu.lobbyButton = Add(menu, "lobbyButton", new Button { Text = "Lobby" });
		menu.optionsButton = Add(menu, "optionsButton", new Button { Text = "Options" });
		return menu;
	}

	private static Node Options()
	{
		var options = new Options { Name = "Options" };
		options.sfxSlider = Add(options, "sfxSlider", new HSlider());
		options.sfxShowText = Add(options, "sfxShowText", new Label());
		options.musicSlider = Add(options, "musicSlider", new HSlider());
		options.musicShowText = Add(options, "musicShowText", new Label());
		options.UISFXSlider = Add(options, "UISFXSlider", new HSlider());
		options.UISFXShowText = Add(options, "UISFXShowText", new Label());
		options.backButton = Add(options, "backButton", new Button { Text = "Back" });
		return options;
	}

	private static Node Lobby()
	{
		var lobby = new Lobby { Name = "Lobby" };
		lobby.addressInput = Add(lobby, "addressInput", new LineEdit());
		lobby.hostButton = Add(lobby, "hostButton", new Button { Text = "Host" });
		lobby.joinButton = Add(lobby, "joinButton", new Button { Text = "Join" });
		lobby.readyButton = Add(lobby, "readyButton", new Button { Text = "Ready" });
		lobby.backButton = Add(lobby, "backButton", new Button { Text = "Back" });
		lobby.statusLabel = Add(lobby, "statusLabel", new Label());
		lobby.playerList = Add(lobby, "playerList", new VBoxContainer());
		return lobby;
	}

	private static Node CardTemplate()
	{
		// The card is 150 by 210. Node names do not always match the fields they fill: the edge
		// shader is named CardFrontBackgroundShader and the animation player AnimationPlayer.
		var card = new CardHandler { Name = "CardTemplate", Size = new Vector2(150, 210) };
		card.CardFrontBackgroundEdge = Add(card, "CardFrontBackgroundShader", new CardFrontBackgroundShader { Material = new ShaderMaterial() });
		card.CardTexture = Add(card, "CardTexture", new TextureRect());
		card.InnerCardTexture = Add(card, "InnerCardTexture", new TextureRect());
		card.CardName = Add(card, "CardName", new Label());
		card.CardDescription = Add(card, "CardDescription", new Label());
		card.CardAnimationPlayer = Add(card, "AnimationPlayer", new AnimationPlayer());
		var animations = new AnimationLibrary();
		// Each of the four names gets an Animation with no tracks, so a lookup by that name finds
		// something.
		foreach (var name in new[] { "FlipCard", "ShakeCard", "PopCard", "DropCard" })
			animations.AddAnimation(name, new Animation());
		// The library is added under the empty name, which is the default library, so its
		// animations are found by bare names such as FlipCard.
		card.CardAnimationPlayer.AddAnimationLibrary("", animations);
		return card;
	}

	private static Node Player()
	{
		var player = new Player { Name = "Player" };
		player.PlayerIcon = Add(player, "PlayerIcon", new Sprite2D());
		player.PlayerNameLabel = Add(player, "PlayerNameLabel", new Label());
		player.HealthLabel = Add(player, "HealthLabel", new Label());
		return player;
	}

	// Cards sit two levels below PlayerCardManager (hand, sequence, graveyard, boss card zone),
	// since a card finds its manager as its parent's parent's parent.
	private static Node Game(PackedScene cardTemplate, PackedScene playerScene)
	{
		var game = new Node { Name = "Game" };
		// GameManager gets the packed Player scene to make players from.
		var gameManager = Add(game, "GameManager", new GameManager { PlayerScene = playerScene });
		// The four element counters start as the text "0". Each label is paired with its progress
		// bar, in the order air, fire, earth, water.
		gameManager.airLabel = Add(gameManager, "airLabel", new Label { Text = "0" });
		gameManager.AirProgressBar = Add(gameManager, "AirProgressBar", new TextureProgressBar());
		gameManager.fireLabel = Add(gameManager, "fireLabel", new Label { Text = "0" });
		gameManager.FireProgressBar = Add(gameManager, "FireProgressBar", new TextureProgressBar());
		gameManager.earthLabel = Add(gameManager, "earthLabel", new Label { Text = "0" });
		gameManager.EarthProgressBar = Add(gameManager, "EarthProgressBar", new TextureProgressBar());
		gameManager.waterLabel = Add(gameManager, "waterLabel", new Label { Text = "0" });
		gameManager.WaterProgressBar = Add(gameManager, "WaterProgressBar", new TextureProgressBar());

		var positions = Add(game, "PlayerIconBarrier", new Node2D());
		// Four seat positions 200 apart along y = 500 (x = 200, 400, 600, 800), all under one
		// PlayerIconBarrier node.
		gameManager.PlayerPosition1 = Add(positions, "PlayerPosition1", new Node2D { Position = new Vector2(200, 500) });
		gameManager.PlayerPosition2 = Add(positions, "PlayerPosition2", new Node2D { Position = new Vector2(400, 500) });
		gameManager.PlayerPosition3 = Add(positions, "PlayerPosition3", new Node2D { Position = new Vector2(600, 500) });
		gameManager.PlayerPosition4 = Add(positions, "PlayerPosition4", new Node2D { Position = new Vector2(800, 500) });

		// PlayerCardManager and GameManager point at each other: the card manager through its
		// GameManager export, and the game manager through PlayerCardManagerNode.
		var cards = Add(game, "PlayerCardManager", new PlayerCardManager { CardTemplate = cardTemplate, GameManager = gameManager });
		gameManager.PlayerCardManagerNode = cards;
		cards.CardsContainer = Add(Add(cards, "Hand", new Control()), "CardsContainer", new HBoxContainer());
		cards.SequencePanel = Add(cards, "SequencePanel", new Panel());
		// CardSequenceControl and SequencePanel are the same Panel.
		cards.CardSequenceControl = cards.SequencePanel;
		cards.CardSequenceHBox = Add(cards.SequencePanel, "CardSequenceHBox", new CardSequenceHBox());
		cards.GraveyardNode = Add(Add(cards, "GraveyardPile", new Node2D()), "Graveyard", new Node2D());
		// BossCardZone is stored in no field. BossCardManager, a sibling of PlayerCardManager,
		// reaches it through BossCardZonePath, whose leading .. climbs to Game.
		Add(Add(cards, "BossCardPanel", new Control()), "BossCardZone", new Control());

		// Deck, Boss and the managers below are direct children of Game. Their links are filled in
		// by member name with Set.
		cards.Deck = Add(game, "Deck", new Deck());
		cards.Deck.Set("_playerCardManager", cards);
		var boss = Add(game, "Boss", new Boss());
		boss.HealthLabel = Add(boss, "HealthLabel", new Label());
		gameManager.Boss = boss;

		var bossCards = Add(game, "BossCardManager", new BossCardManager
		{
			CardUiPrefab = cardTemplate,
			BossCardZonePath = "../PlayerCardManager/BossCardPanel/BossCardZone",
			SequenceBoxPath = "../PlayerCardManager/SequencePanel/CardSequenceHBox"
		});
		bossCards.Set("_playerCardManager", cards);
		Add(game, "CardResolver", new CardResolver());

		var turns = Add(game, "TurnManager", new TurnManager());
		turns.Set("_gameStateLabel", Add(turns, "GameStateLabel", new Label()));
		turns.Set("_currentTurnLabel", Add(turns, "currentTurnLabel", new Label()));
		turns.Set("_gameManager", gameManager);
		turns.Set("_playerCardManager", cards);
		// TurnManager is given the card manager under both _playerCardManager and
		// playerCardManager.
		turns.Set("playerCardManager", cards);
		turns.Set("_boss", boss);
		turns.Set("_bossCardManager", bossCards);
		turns.Set("_graveyard", cards.GraveyardNode);
		// The button is linked to TurnManager through the name turnManager.
		Add(game, "TurnPassButton", new TurnPassButton { Text = "Next Phase" }).Set("turnManager", turns);
		var seeAll = Add(game, "AllSeeCardsButton", new AllSeeCardsButton { Text = "See All Cards" });
		seeAll.Set("_playerCardManager", cards);
		seeAll.Set("_gameManager", gameManager);

		// The end screen's title label and menu button are stored in no field, so any code that
		// uses them must find them under GameEndScreen/Panel.
		var endPanel = Add(Add(game, "GameEndScreen", new GameEndScreen()), "Panel", new Panel());
		Add(endPanel, "TitleLabel", new Label());
		Add(endPanel, "MenuButton", new Button { Text = "Main Menu" });
		return game;
	}
}
