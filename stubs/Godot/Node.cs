// Stand-in for Godot's Node: the node tree with names and paths, entering and leaving the scene
// tree (_Ready once per node, children first; _ExitTree), QueueFree at the end of the frame,
// Duplicate, process modes under pause, and the RPC calls that MultiplayerApi carries out.
using System;
using System.Collections.Generic;
using System.Linq;
using Godot.Collections;
using Godot.StandIn;

namespace Godot;

public partial class Node : GodotObject
{
	/// <summary>
	/// A node holds its parent, children and tree. AddChild, RemoveChild and Free move whole
	/// subtrees into and out of the tree through Enter, ReadyAll and Exit. Rpc and RpcId hand off
	/// to the tree's MultiplayerApi.
	/// </summary>
	public new class SignalName : GodotObject.SignalName
	{
	}

	public enum ProcessModeEnum { Inherit, Pausable, WhenPaused, Always, Disabled }

	public enum InternalMode { Disabled, Front, Back }

	[Flags]
	public enum DuplicateFlags { Signals = 1, Groups = 2, Scripts = 4, UseInstantiation = 8 }

	private static int _autoNameCounter;
	private StringName _name = "";
	private Node _parent;
	private readonly List<Node> _children = new();
	private SceneTree _tree;
	private bool _readyDone;
	private bool _queued;
	private int _authority = 1;

	public StringName Name
	{
		get => _name;
		set
		{
			_name = value;
			_parent?.MakeNameUnique(this);
		}
	}

	public Node Owner { get; set; }

	[Stored] public ProcessModeEnum ProcessMode { get; set; }

	public MultiplayerApi Multiplayer => (_tree ?? App.Current.Tree).Multiplayer;

	public virtual void _Ready()
	{
	}

	public virtual void _Process(double delta)
	{
	}

	public virtual void _Input(InputEvent @event)
	{
	}

	public virtual void _ExitTree()
	{
	}

	public SceneTree GetTree() => _tree;

	public bool IsInsideTree() => _tree != null;

	public Viewport GetViewport() => _tree?.Root;

	public Node GetParent() => _parent;

	/// <summary>
	/// includeInternal is ignored, and AddChild ignores its internal mode, so every child counts as
	/// ordinary, whereas Godot leaves internal children out unless includeInternal is true.
	/// </summary>
	public int GetChildCount(bool includeInternal = false) => _children.Count;

	public Array<Node> GetChildren(bool includeInternal = false)
	{
		var children = new Array<Node>();
		foreach (var child in _children) children.Add(child);
		return children;
	}

	internal IReadOnlyList<Node> Children => _children;

	public T GetChild<T>(int idx, bool includeInternal = false) where T : class
	{
		if (idx < 0) idx += _children.Count;
		if (idx < 0 || idx >= _children.Count)
		{
			GD.PrintErr($"Index {idx} out of bounds for the children of {GetPath()}.");
			return null;
		}
		return (T)(object)_children[idx];
	}

	public Node GetNodeOrNull(NodePath path)
	{
		Node node = this;
		if (path.IsAbsolute())
		{
			node = _tree?.Root;
			var names = path.Names;
			if (node == null || names.Length == 0 || names[0] != node.Name) return null;
			return node.GetNodeOrNull(string.Join('/', names.Skip(1)));
		}
		foreach (var name in path.Names)
		{
			node = name switch
			{
				"." => node,
				".." => node._parent,
				_ => node._children.FirstOrDefault(c => c.Name == name),
			};
			if (node == null) return null;
		}
		return node;
	}

	public Node GetNode(NodePath path)
	{
		var node = GetNodeOrNull(path);
		if (node == null) GD.PrintErr($"Node not found: \"{path}\" (relative to \"{GetPath()}\").");
		return node;
	}

	public T GetNode<T>(NodePath path) where T : class => (T)(object)GetNode(path);

	public T GetNodeOrNull<T>(NodePath path) where T : class => GetNodeOrNull(path) as T;

	public bool HasNode(NodePath path) => GetNodeOrNull(path) != null;

	public NodePath GetPath()
	{
		var names = new List<string>();
		for (var node = this; node != null; node = node._parent) names.Insert(0, node.Name);
		return "/" + string.Join('/', names);
	}

	public void AddChild(Node node, bool forceReadableName = false, InternalMode @internal = InternalMode.Disabled)
	{
		if (node._parent != null)
		{
			GD.PrintErr($"Can't add child '{node.Name}' to '{Name}', already has a parent '{node._parent.Name}'.");
			return;
		}
		if (string.IsNullOrEmpty(node.Name)) node._name = $"@{Reflect.EngineClassName(node.GetType())}@{++_autoNameCounter}";
		node._parent = this;
		_children.Add(node);
		MakeNameUnique(node);
		ChildrenChanged();
		if (_tree != null)
		{
			node.Enter(_tree);
			node.ReadyAll();
		}
	}

	public void RemoveChild(Node node)
	{
		// A node that is not a child is ignored silently here, whereas Godot prints an error for
		// it.
		if (node._parent != this) return;
		if (node._tree != null) node.Exit();
		_children.Remove(node);
		node._parent = null;
		ChildrenChanged();
	}

	public void MoveChild(Node childNode, int toIndex)
	{
		if (childNode._parent != this) return;
		_children.Remove(childNode);
		if (toIndex < 0) toIndex += _children.Count + 1;
		_children.Insert(Math.Clamp(toIndex, 0, _children.Count), childNode);
		ChildrenChanged();
	}

	public void QueueFree()
	{
		if (_queued) return;
		_queued = true;
		App.Current.QueueDelete(this);
	}

	public bool IsQueuedForDeletion() => _queued;

	internal void Free()
	{
		_parent?.RemoveChild(this);
		foreach (var node in Descendants()) node.Freed = true;
	}

	/// <summary>
	/// The flags are ignored and SceneCloner decides what is copied, whereas Godot's Duplicate
	/// honors them.
	/// </summary>
	public Node Duplicate(int flags = 15) => SceneCloner.Clone(this);

	public void SetMultiplayerAuthority(int id, bool recursive = true)
	{
		_authority = id;
		if (recursive)
			foreach (var child in _children) child.SetMultiplayerAuthority(id);
	}

	public int GetMultiplayerAuthority() => _authority;

	public Error Rpc(StringName method, params Variant[] args) => Multiplayer.SendRpc(this, method, 0, args);

	public Error RpcId(long peerId, StringName method, params Variant[] args) => Multiplayer.SendRpc(this, method, peerId, args);

	// Whether _Process and input reach this node now: a paused tree stops Pausable nodes, and
	// Inherit takes the parent's mode (Pausable at the root).
	internal bool CanProcess()
	{
		var mode = ProcessMode;
		for (var node = _parent; mode == ProcessModeEnum.Inherit && node != null; node = node._parent) mode = node.ProcessMode;
		bool paused = _tree?.Paused ?? false;
		return mode switch
		{
			ProcessModeEnum.Always => true,
			ProcessModeEnum.Disabled => false,
			ProcessModeEnum.WhenPaused => paused,
			_ => !paused,
		};
	}

	internal IEnumerable<Node> Descendants()
	{
		yield return this;
		foreach (var child in _children.ToList())
			foreach (var node in child.Descendants())
				yield return node;
	}

	internal virtual void ChildrenChanged()
	{
	}

	internal virtual void EnteredTree()
	{
	}

	// Godot renames a node whose name a sibling already has.
	private void MakeNameUnique(Node child)
	{
		string name = child._name;
		for (int i = 2; _children.Any(c => c != child && c.Name == child._name); i++)
			child._name = $"@{name}@{i}";
	}

	private void Enter(SceneTree tree)
	{
		_tree = tree;
		EnteredTree();
		tree.EmitSignal("node_added", this);
		foreach (var child in _children.ToList()) child.Enter(tree);
	}

	private void ReadyAll()
	{
		foreach (var child in _children.ToList()) child.ReadyAll();
		if (_readyDone || _tree == null) return;
		_readyDone = true;
		App.Guard(_Ready);
	}

	private void Exit()
	{
		foreach (var child in _children.ToList()) child.Exit();
		App.Guard(_ExitTree);
		_tree = null;
	}

	// The root enters the tree with the autoloads and the main scene when the program starts.
	internal void EnterAsRoot(SceneTree tree)
	{
		Enter(tree);
		ReadyAll();
	}
}
