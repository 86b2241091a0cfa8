// The stand-in engine's main loop, in place of the Godot editor's runner: it reads project.godot,
// adds the autoloads and the main scene, and runs frames of 1/60 s: network, awaited code, timers,
// _Process, then the end of the frame (deferred calls, the scene change, freed nodes).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace Godot.StandIn;

public sealed class App
{
	public static App Current { get; private set; }

	internal readonly Dictionary<string, WeakReference<Resource>> Resources = new();
	internal readonly MainLoopContext Context = new();
	private readonly List<Action> _deferred = new();
	private readonly List<Node> _deleteQueue = new();

	public string ProjectDir { get; }
	public string UserDir { get; }
	public SceneTree Tree { get; private set; }
	public long Frames { get; private set; }
	public Vector2 MousePosition { get; internal set; }
	public bool QuitRequested { get; internal set; }

	private App(string projectDir)
	{
		ProjectDir = Path.GetFullPath(projectDir);
		var settings = File.ReadAllText(Path.Combine(ProjectDir, "project.godot"));
		string name = Regex.Match(settings, "config/name=\"(.*)\"").Groups[1].Value;
		string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
		if (string.IsNullOrEmpty(data)) data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
		UserDir = Path.Combine(data, "godot", "app_userdata", name);
		Directory.CreateDirectory(UserDir);
	}

	// Starts the project in a folder as `godot --path <dir>` would: the autoloads are made and added
	// in their order, the main scene is loaded and added, and only then does the root enter the tree
	// (_Ready of the autoloads first, then of the main scene). Without its main scene it quits.
	public static App Start(string projectDir)
	{
		var app = new App(projectDir);
		Current = app;
		var settings = File.ReadAllText(Path.Combine(app.ProjectDir, "project.godot"));
		app.InContext(() =>
		{
			app.Tree = new SceneTree();
			string autoloads = Regex.Match(settings, @"\[autoload\]([^\[]*)").Groups[1].Value;
			foreach (Match autoload in Regex.Matches(autoloads, "^(\\w+)=\"\\*(.+)\"", RegexOptions.Multiline))
			{
				var node = (Node)Activator.CreateInstance(FindClass(Path.GetFileNameWithoutExtension(autoload.Groups[2].Value)));
				node.Name = autoload.Groups[1].Value;
				app.Tree.Root.AddChild(node);
			}
			string mainScene = Regex.Match(settings, "run/main_scene=\"(.*)\"").Groups[1].Value;
			var scene = ResourceLoader.Load<PackedScene>(mainScene)?.Instantiate();
			if (scene == null)
			{
				GD.PrintErr($"Failed loading scene: {mainScene}.");
				app.QuitRequested = true;
				return;
			}
			app.Tree.CurrentScene = scene;
			app.Tree.Root.AddChild(scene);
			app.Tree.Root.EnterAsRoot(app.Tree);
			app.EndFrame();
		});
		return app;
	}

	public static Type FindClass(string name) =>
		typeof(App).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && typeof(GodotObject).IsAssignableFrom(t))
		?? throw new InvalidOperationException($"No class named {name}.");

	public string Globalize(string path)
	{
		if (path.StartsWith("res://")) return Path.Combine(ProjectDir, path[6..]);
		if (path.StartsWith("user://")) return Path.Combine(UserDir, path[7..]);
		return Path.Combine(ProjectDir, path);
	}

	// Runs frames without waiting between them.
	public void Step(int frames = 1)
	{
		for (int i = 0; i < frames; i++) InContext(Frame);
	}

	public void Wait(double seconds) => Step((int)Math.Round(seconds * 60));

	// Runs one typed command (see Commands), then a frame, as a command typed at the program does.
	public void Run(string command)
	{
		InContext(() => Commands.Run(this, command));
		Step();
	}

	internal void Defer(Action action) => _deferred.Add(action);

	internal void QueueDelete(Node node) => _deleteQueue.Add(node);

	internal static void Guard(Action action)
	{
		try
		{
			action();
		}
		catch (Exception e)
		{
			ReportException(e);
		}
	}

	// An exception in the game's code is printed and the game goes on, as in Godot.
	internal static void ReportException(Exception e) => Console.Error.WriteLine($"ERROR: {e.GetType().Name}: {e.Message}\n{e.StackTrace}");

	private void InContext(Action action)
	{
		var previous = SynchronizationContext.Current;
		Current = this;
		SynchronizationContext.SetSynchronizationContext(Context);
		try
		{
			action();
		}
		finally
		{
			SynchronizationContext.SetSynchronizationContext(previous);
		}
	}

	private void Frame()
	{
		const double delta = 1.0 / 60;
		Frames++;
		Tree.Multiplayer.Poll();
		Context.RunPending();
		Tree.ProcessTimers(delta);
		Context.RunPending();
		foreach (var node in Tree.Root.Descendants().ToList())
		{
			if (node.IsInsideTree() && node.CanProcess()) Guard(() => node._Process(delta));
		}
		EndFrame();
	}

	private void EndFrame()
	{
		while (_deferred.Count > 0)
		{
			var calls = _deferred.ToList();
			_deferred.Clear();
			calls.ForEach(Guard);
		}
		Tree.FlushSceneChange();
		var deleted = _deleteQueue.ToList();
		_deleteQueue.Clear();
		deleted.ForEach(node => node.Free());
		Context.RunPending();
	}
}

// Godot's synchronization context: code after an await goes on on the main loop.
internal sealed class MainLoopContext : SynchronizationContext
{
	private readonly ConcurrentQueue<(SendOrPostCallback Callback, object State)> _pending = new();

	public override void Post(SendOrPostCallback d, object state) => _pending.Enqueue((d, state));

	public override void Send(SendOrPostCallback d, object state) => d(state);

	public void RunPending()
	{
		while (_pending.TryDequeue(out var item)) App.Guard(() => item.Callback(item.State));
	}
}
