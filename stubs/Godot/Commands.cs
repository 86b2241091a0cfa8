// The stand-in's window, mouse and keyboard: typed commands, one a line, run between frames.
//   tree                        the current scene's visible nodes, with texts, values and states
//   press <node>                clicks a button (a disabled one does nothing)
//   type <node> <text>          types into a line edit
//   slide <node> <value>        moves a slider
//   hover <node>                the mouse enters a control (and leaves the one hovered before)
//   drag <card> <target> [x]    drags a control onto a drop target, dropped at x (default: the end)
//   mouse press|move|release <x> <y>   the left mouse button at a position, for _Input
//   add <class> [parent]        adds a node of a script class and the nodes it exports
//   wait <seconds>              lets the game run
//   quit
// Like Godot's mouse, press, hover and drag reach no control that is hidden (they say so) or that a
// pause stops.
// A node is named by its path (from the current scene, or from /root), by its name when that is
// unique, or as <node>#<n> for the n-th child of a node; a name with spaces goes in double quotes.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Godot.StandIn;

internal static class Commands
{
	private static Control _hovered;

	public static void Run(App app, string line)
	{
		var words = Regex.Matches(line, "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToArray();
		if (words.Length == 0) return;
		try
		{
			switch (words[0])
			{
				case "tree":
					Console.Write(Describe(app.Tree.CurrentScene));
					break;
				case "press":
					if (Find<BaseButton>(app, words[1]) is { } button && Reaches(button)) button.Click();
					break;
				case "type":
					Find<LineEdit>(app, words[1]).Text = string.Join(' ', words.Skip(2));
					break;
				case "slide":
					Find<Range>(app, words[1]).Value = double.Parse(words[2], CultureInfo.InvariantCulture);
					break;
				case "hover":
					var control = Find<Control>(app, words[1]);
					if (!Reaches(control)) break;
					if (GodotObject.IsInstanceValid(_hovered)) _hovered.EmitSignal("mouse_exited");
					_hovered = control;
					control.EmitSignal("mouse_entered");
					break;
				case "drag":
					Drag(app, Find<Control>(app, words[1]), Find<Control>(app, words[2]), words.Length > 3 ? float.Parse(words[3], CultureInfo.InvariantCulture) : float.MaxValue);
					break;
				case "mouse":
					Mouse(app, words[1], new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)));
					break;
				case "wait":
					app.Wait(double.Parse(words[1], CultureInfo.InvariantCulture));
					break;
				case "add":
					Add(words[1], words.Length > 2 ? Find<Node>(app, words[2]) : app.Tree.CurrentScene);
					break;
				case "quit":
					app.QuitRequested = true;
					break;
				default:
					Console.WriteLine($"! unknown command: {words[0]}");
					break;
			}
		}
		catch (Exception e) when (e is IndexOutOfRangeException or FormatException or ArgumentException or InvalidOperationException)
		{
			Console.WriteLine($"! {line}: {e.Message}");
		}
	}

	private static T Find<T>(App app, string name) where T : Node
	{
		var child = Regex.Match(name, "^([^#]+)#(\\d+)/?(.*)$");
		if (child.Success)
		{
			var node = Find<Node>(app, child.Groups[1].Value).GetChild<Node>(int.Parse(child.Groups[2].Value));
			return (child.Groups[3].Length > 0 ? node?.GetNodeOrNull(child.Groups[3].Value) : node) as T ?? throw new ArgumentException($"no {typeof(T).Name} {name}");
		}
		var scene = app.Tree.CurrentScene;
		var nodes = name.Contains('/')
			? new[] { name.StartsWith('/') ? app.Tree.Root.GetNodeOrNull(name) : scene?.GetNodeOrNull(name) }.Where(n => n != null).ToList()
			: app.Tree.Root.Descendants().Where(n => n.Name == name && !n.IsQueuedForDeletion()).ToList();
		if (nodes.Count != 1) throw new ArgumentException(nodes.Count == 0 ? $"no node {name}" : $"{nodes.Count} nodes are named {name}; give a path");
		return nodes[0] as T ?? throw new ArgumentException($"{name} is not a {typeof(T).Name}");
	}

	// Makes a node of a script class as Godot's editor would: each node it exports is made as its
	// child named after the export; then it enters the tree under the parent.
	private static void Add(string className, Node parent)
	{
		var node = (Node)Activator.CreateInstance(App.FindClass(className));
		node.Name = className;
		foreach (var member in Reflect.StoredMembers(node.GetType()).Where(m => typeof(Node).IsAssignableFrom(Reflect.MemberType(m))))
		{
			var child = (Node)Activator.CreateInstance(Reflect.MemberType(member));
			child.Name = member.Name;
			node.AddChild(child);
			Reflect.SetValue(member, node, child);
		}
		parent.AddChild(node);
	}

	private static bool Reaches(Control control)
	{
		if (!control.IsVisibleInTree()) Console.WriteLine($"! {control.Name} is hidden");
		return control.IsVisibleInTree() && control.CanProcess();
	}

	// A press and a move on the control starts its drag; the target then takes the drop if it can.
	private static void Drag(App app, Control card, Control target, float x)
	{
		if (!Reaches(card) || !Reaches(target)) return;
		var viewport = app.Tree.Root;
		viewport.Drag = null;
		card._GuiInput(new InputEventMouseButton { ButtonIndex = MouseButton.Left, Pressed = true });
		card._GuiInput(new InputEventMouseMotion { Relative = new Vector2(10, 0) });
		if (viewport.Drag is not { } drag)
		{
			Console.WriteLine($"! {card.Name} did not start a drag");
			return;
		}
		viewport.Drag = null;
		var position = new Vector2(x, 0);
		if (target._CanDropData(position, drag.Data)) target._DropData(position, drag.Data);
		else Console.WriteLine($"! {target.Name} refused the drop");
	}

	private static void Mouse(App app, string action, Vector2 position)
	{
		var previous = app.MousePosition;
		app.MousePosition = position;
		InputEvent input = action == "move"
			? new InputEventMouseMotion { Position = position, Relative = position - previous }
			: new InputEventMouseButton { Position = position, ButtonIndex = MouseButton.Left, Pressed = action == "press" };
		foreach (var node in app.Tree.Root.Descendants().Reverse().ToList())
		{
			if (node.IsInsideTree() && node.CanProcess()) node._Input(input);
		}
	}

	public static string Describe(Node root)
	{
		var text = new StringBuilder();
		if (root != null) Describe(root, 0, text);
		return text.ToString();
	}

	private static void Describe(Node node, int depth, StringBuilder text)
	{
		if (node is CanvasItem { Visible: false } || node is CanvasLayer { Visible: false }) return;
		text.Append(' ', depth * 2).Append(node.Name);
		switch (node)
		{
			case Label label: text.Append($" \"{label.Text}\""); break;
			case Button button: text.Append($" \"{button.Text}\""); break;
			case LineEdit edit: text.Append($" \"{edit.Text}\""); break;
			case Range range: text.Append(string.Create(CultureInfo.InvariantCulture, $" value={range.Value}")); break;
		}
		if (node is BaseButton { Disabled: true }) text.Append(" [disabled]");
		if (node is BaseButton { ToggleMode: true } toggle) text.Append(toggle.ButtonPressed ? " [on]" : " [off]");
		if (node is Node2D { Position: var position } && position != Vector2.Zero) text.Append($" at {position}");
		var texture = node switch { Sprite2D sprite => sprite.Texture, TextureRect rect => rect.Texture, _ => null };
		if (texture != null) text.Append($" texture={texture.ResourcePath}");
		if (node is CanvasItem { ZIndex: not 0 } item) text.Append($" z={item.ZIndex}");
		if (node is CanvasItem canvas && !canvas.Modulate.Equals(Colors.White)) text.Append($" modulate={canvas.Modulate}");
		if (node is Control { Scale: var scale } && scale != Vector2.One) text.Append($" scale={scale}");
		if (node is Control control)
			foreach (var (name, color) in control.ColorOverrides) text.Append($" {name}={color}");
		text.Append('\n');
		foreach (var child in node.Children) Describe(child, depth + 1, text);
	}
}
