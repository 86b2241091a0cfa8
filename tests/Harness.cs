// Starts the game on the stand-in engine: in this process (Game), or as a separate program that
// is typed into (Program), as a player at a second machine would.
using System.Diagnostics;
using System.Text;
using Godot;
using Godot.StandIn;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
	public static readonly string Root = FindRoot();
	private readonly StringWriter _output = new();
	private readonly TextWriter _previous = Console.Out;

	public Game(string userData = null)
	{
		UserData = userData ?? Directory.CreateTempSubdirectory("game-user").FullName;
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", UserData);
		Console.SetOut(_output);
		App = App.Start(Root);
	}

	// Hosts a lobby alone and readies up: the Game scene with this one player.
	public static Game Solo()
	{
		var game = new Game();
		game.Run("press lobbyButton", "press hostButton", "press readyButton");
		game.Until(() => (string)game.Scene?.Name == "Game");
		return game;
	}

	// A player or boss card's data by its file name.
	public static CardData Card(string name)
	{
		string folder = File.Exists($"{Root}/assets/Cards/PlayerCardResources/{name}.tres") ? "PlayerCardResources" : "BossCardResources";
		return GD.Load<CardData>($"res://assets/Cards/{folder}/{name}.tres");
	}

	// Resolves a sequence made of these cards (file names of card data) as the game does: the
	// player cards dropped by this player, then each boss card shown and inserted at its place.
	public void Resolve(params string[] names)
	{
		var sequence = CardSequenceHBox.Instance;
		foreach (var card in names.Select(Card).Where(c => c.CardType == CardType.PLAYER))
			sequence.SetCardInSequence(card.ToDictionary(), sequence.GetChildCount(), false, false);
		var me = GameManager.Instance.Players[1];
		me.CurrentPlayerState = PlayerState.State.IsMyTurn;
		Get<PlayerCardManager>("/root/Game/PlayerCardManager").SetCardsInSequenceFromHBox(sequence.GetPath());
		me.CurrentPlayerState = PlayerState.State.IsWaiting;
		var bossCards = Get<BossCardManager>("/root/Game/BossCardManager");
		for (int i = 0; i < names.Length; i++)
		{
			if (Card(names[i]).CardType != CardType.BOSS) continue;
			bossCards.ShowCard(Card(names[i]));
			bossCards.InsertCardIntoSequence(i);
		}
		var resolving = GameManager.Instance.ResolveCardsInSequence();
		Until(() => resolving.IsCompleted);
	}

	public App App { get; }
	public string UserData { get; }
	public string Output => _output.ToString();
	public Node Scene => App.Tree.CurrentScene;

	public T Get<T>(string path) where T : class => App.Tree.Root.GetNode<T>(path);

	// Runs commands and returns what they printed.
	public string Run(params string[] commands)
	{
		int start = _output.GetStringBuilder().Length;
		foreach (var command in commands) App.Run(command);
		return _output.ToString()[start..];
	}

	// Steps frames until the condition holds, for what arrives over the network.
	public void Until(Func<bool> condition, double seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		while (!condition())
		{
			if (clock.Elapsed.TotalSeconds > seconds) throw new TimeoutException("the game did not get there: " + Run("tree"));
			App.Step();
			Thread.Sleep(2);
		}
	}

	public void Dispose()
	{
		App.Tree.Multiplayer.MultiplayerPeer?.Close();
		Console.SetOut(_previous);
	}

	private static string FindRoot()
	{
		var dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (!File.Exists(Path.Combine(dir.FullName, "project.godot"))) dir = dir.Parent;
		return dir.FullName;
	}
}

public sealed class Program : IDisposable
{
	private readonly Process _process;
	private readonly StringBuilder _output = new();
	private int _marks;

	public Program()
	{
		var start = new ProcessStartInfo("dotnet", $"\"{typeof(App).Assembly.Location}\" --path \"{Game.Root}\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
		};
		start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory("program-user").FullName;
		_process = Process.Start(start);
		_process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
		_process.ErrorDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
		_process.BeginOutputReadLine();
		_process.BeginErrorReadLine();
	}

	public string Output
	{
		get { lock (_output) return _output.ToString(); }
	}

	public void Type(params string[] commands)
	{
		foreach (var command in commands) _process.StandardInput.WriteLine(command);
	}

	// The visible tree now: the unknown command after it marks where its output ends.
	public string Tree()
	{
		string mark = $"mark{++_marks}";
		int start = Output.Length;
		Type("tree", mark);
		WaitFor("unknown command: " + mark);
		string text = Output[start..];
		return text[..text.IndexOf("! unknown command: " + mark)];
	}

	public string WaitFor(string text, double seconds = 20)
	{
		var clock = Stopwatch.StartNew();
		while (!Output.Contains(text))
		{
			if (clock.Elapsed.TotalSeconds > seconds || _process.HasExited) throw new TimeoutException($"no \"{text}\" in:\n{Output}");
			Thread.Sleep(20);
		}
		return Output;
	}

	// Types `tree` until its output holds the text (or, with present false, no longer holds it).
	public string TreeWith(string text, bool present = true) => TreeWhere($"{(present ? "no" : "still")} \"{text}\"", tree => tree.Contains(text) == present);

	public string TreeMatching(string pattern) => TreeWhere($"no match of {pattern}", tree => System.Text.RegularExpressions.Regex.IsMatch(tree, pattern));

	private string TreeWhere(string failure, Func<string, bool> condition)
	{
		var clock = Stopwatch.StartNew();
		string tree;
		while (!condition(tree = Tree()))
		{
			if (clock.Elapsed.TotalSeconds > 20) throw new TimeoutException($"{failure} in:\n{tree}");
			Thread.Sleep(100);
		}
		return tree;
	}

	public void Dispose()
	{
		if (_process.HasExited) return;
		Type("quit");
		if (!_process.WaitForExit(5000)) _process.Kill();
	}
}
