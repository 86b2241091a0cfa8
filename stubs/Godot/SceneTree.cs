// Stand-in for Godot's SceneTree, Window/Viewport and SceneTreeTimer: the root, the current scene and
// scene changes, pause, timers, the node_added signal, and the 2D point query over Area2D nodes.
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;
using Godot.StandIn;

namespace Godot;

public partial class SceneTree : GodotObject
{
	private readonly List<SceneTreeTimer> _timers = new();
	private Node _pendingScene;

	public SceneTree()
	{
		Root = new Window { Name = "root" };
	}

	public Window Root { get; }

	public Node CurrentScene { get; internal set; }

	public bool Paused { get; set; }

	public MultiplayerApi Multiplayer { get; } = new();

	public SceneTreeTimer CreateTimer(double timeSec, bool processAlways = true, bool processInPhysics = false, bool ignoreTimeScale = false)
	{
		var timer = new SceneTreeTimer { TimeLeft = timeSec, ProcessAlways = processAlways };
		_timers.Add(timer);
		return timer;
	}

	// As Godot 4 does it: the current scene leaves the tree at once; at the end of the frame it is
	// freed and the new scene is made and added.
	public Error ChangeSceneToFile(string path)
	{
		var scene = ResourceLoader.Load<PackedScene>(path);
		if (scene == null) return Error.CantCreate;
		if (CurrentScene != null)
		{
			var old = CurrentScene;
			Root.RemoveChild(old);
			App.Current.QueueDelete(old);
			CurrentScene = null;
		}
		_pendingScene = scene.Instantiate();
		return Error.Ok;
	}

	internal void FlushSceneChange()
	{
		if (_pendingScene == null) return;
		var scene = _pendingScene;
		_pendingScene = null;
		CurrentScene = scene;
		Root.AddChild(scene);
	}

	internal void ProcessTimers(double delta)
	{
		foreach (var timer in _timers.ToList())
		{
			if (Paused && !timer.ProcessAlways) continue;
			timer.TimeLeft -= delta;
			if (timer.TimeLeft > 0) continue;
			_timers.Remove(timer);
			timer.EmitSignal("timeout");
		}
	}
}

public partial class SceneTreeTimer : GodotObject
{
	public double TimeLeft { get; set; }

	internal bool ProcessAlways;
}

public partial class Viewport : Node
{
	// The window of a new Godot project, 1152 by 648.
	public Rect2 GetVisibleRect() => new(Vector2.Zero, new Vector2(1152, 648));

	public Vector2 GetMousePosition() => App.Current.MousePosition;

	public World2D World2D { get; } = new();

	internal (Variant Data, Control Preview)? Drag;
}

public partial class Window : Viewport
{
}

public partial class World2D : GodotObject
{
	public PhysicsDirectSpaceState2D DirectSpaceState { get; } = new();
}

public partial class PhysicsPointQueryParameters2D : GodotObject
{
	public Vector2 Position { get; set; }
	public bool CollideWithAreas { get; set; }
	public uint CollisionMask { get; set; } = uint.MaxValue;
}

public partial class PhysicsDirectSpaceState2D : GodotObject
{
	// The areas (when asked for) whose rectangle shape holds the point, each as { "collider": area }.
	public Array<Dictionary> IntersectPoint(PhysicsPointQueryParameters2D parameters, int maxResults = 32)
	{
		var hits = new Array<Dictionary>();
		if (!parameters.CollideWithAreas) return hits;
		var areas = App.Current.Tree.Root.Descendants().OfType<Area2D>()
			.Where(a => (a.CollisionLayer & parameters.CollisionMask) != 0 && a.Contains(parameters.Position));
		foreach (var area in areas.Take(maxResults))
			hits.Add(new Dictionary { { "collider", area } });
		return hits;
	}
}
