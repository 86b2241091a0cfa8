// Stand-in for Godot's 2D and GUI nodes: CanvasItem, Node2D, Control and the controls the game
// builds on. Nothing is drawn; each keeps the state the game sets and reads (text, value,
// visibility, position), and box containers place their children side by side at the end of the
// frame.
using System;
using System.Linq;
using Godot.StandIn;

namespace Godot;

public partial class CanvasItem : Node
{
	[Stored] public bool Visible { get; set; } = true;
	[Stored] public Color Modulate { get; set; } = Colors.White;
	[Stored] public int ZIndex { get; set; }
	[Stored] public Material Material { get; set; }

	public Vector2 GetGlobalMousePosition() => App.Current.MousePosition;

	// Visible, with every CanvasItem above it visible and its CanvasLayer, if any, shown.
	public bool IsVisibleInTree()
	{
		for (Node node = this; node != null; node = node.GetParent())
		{
			if (node is CanvasItem { Visible: false } || node is CanvasLayer { Visible: false }) return false;
		}
		return true;
	}

	internal virtual Vector2 LocalPosition { get => Vector2.Zero; set { } }

	internal Vector2 ParentGlobalPosition => GetParent() is CanvasItem parent ? parent.GlobalPositionOf() : Vector2.Zero;

	internal Vector2 GlobalPositionOf() => ParentGlobalPosition + LocalPosition;
}

public partial class Node2D : CanvasItem
{
	[Stored] public Vector2 Position { get; set; }

	public Vector2 GlobalPosition
	{
		get => GlobalPositionOf();
		set => Position = value - ParentGlobalPosition;
	}

	internal override Vector2 LocalPosition { get => Position; set => Position = value; }
}

public partial class Sprite2D : Node2D
{
	[Stored] public Texture2D Texture { get; set; }
}

public partial class Control : CanvasItem
{
	public enum MouseFilterEnum { Stop, Pass, Ignore }

	[Flags]
	public enum SizeFlags { ShrinkBegin = 0, Fill = 1, Expand = 2, ExpandFill = 3, ShrinkCenter = 4, ShrinkEnd = 8 }

	public event Action MouseEntered
	{
		add => AddSignalHandler("mouse_entered", value);
		remove => RemoveSignalHandler("mouse_entered", value);
	}

	public event Action MouseExited
	{
		add => AddSignalHandler("mouse_exited", value);
		remove => RemoveSignalHandler("mouse_exited", value);
	}

	[Stored] public Vector2 Position { get; set; }
	[Stored] public Vector2 Size { get; set; }
	[Stored] public Vector2 Scale { get; set; } = Vector2.One;
	[Stored] public Vector2 PivotOffset { get; set; }
	[Stored] public float AnchorLeft { get; set; }
	[Stored] public float AnchorTop { get; set; }
	[Stored] public float AnchorRight { get; set; }
	[Stored] public float AnchorBottom { get; set; }
	[Stored] public MouseFilterEnum MouseFilter { get; set; }
	[Stored] public SizeFlags SizeFlagsHorizontal { get; set; } = SizeFlags.Fill;
	[Stored] public SizeFlags SizeFlagsVertical { get; set; } = SizeFlags.Fill;

	public Vector2 GlobalPosition
	{
		get => GlobalPositionOf();
		set => Position = value - ParentGlobalPosition;
	}

	internal override Vector2 LocalPosition { get => Position; set => Position = value; }

	public virtual void _GuiInput(InputEvent @event)
	{
	}

	public virtual bool _CanDropData(Vector2 atPosition, Variant data) => false;

	public virtual void _DropData(Vector2 atPosition, Variant data)
	{
	}

	// Starts a drag with this data; the stand-in's drag command then drops it on a target.
	public void ForceDrag(Variant data, Control preview)
	{
		GetViewport().Drag = (data, preview);
	}

	internal readonly System.Collections.Generic.Dictionary<string, Color> ColorOverrides = new();

	public void AddThemeColorOverride(StringName name, Color color) => ColorOverrides[name] = color;
}

public partial class Container : Control
{
}

public partial class BoxContainer : Container
{
	private bool _sortQueued;

	internal override void ChildrenChanged() => QueueSort();

	internal override void EnteredTree() => QueueSort();

	// As Godot does it, a change queues the sort and it runs at the end of the frame: the children
	// are laid out in a row from the left, each as wide as its Size.
	private void QueueSort()
	{
		if (!IsInsideTree() || _sortQueued) return;
		_sortQueued = true;
		App.Current.Defer(() =>
		{
			_sortQueued = false;
			if (!IsInsideTree()) return;
			float x = 0;
			foreach (var child in Children.OfType<Control>())
			{
				child.Position = new Vector2(x, 0);
				x += child.Size.X;
			}
		});
	}
}

public partial class HBoxContainer : BoxContainer
{
}

public partial class VBoxContainer : BoxContainer
{
}

public partial class Panel : Control
{
}

public partial class Label : Control
{
	[Stored] public string Text { get; set; } = "";
}

public partial class LineEdit : Control
{
	[Stored] public string Text { get; set; } = "";
}

public partial class TextureRect : Control
{
	[Stored] public Texture2D Texture { get; set; }
}

public partial class BaseButton : Control
{
	private bool _buttonPressed;

	public event Action Pressed
	{
		add => AddSignalHandler("pressed", value);
		remove => RemoveSignalHandler("pressed", value);
	}

	[Stored] public bool Disabled { get; set; }
	[Stored] public bool ToggleMode { get; set; }

	[Stored]
	public bool ButtonPressed
	{
		get => _buttonPressed;
		set
		{
			if (_buttonPressed == value) return;
			_buttonPressed = value;
			EmitSignal("toggled", value);
		}
	}

	public bool IsPressed() => ButtonPressed;

	public void SetPressed(bool pressed) => ButtonPressed = pressed;

	// A click: nothing when disabled; a toggle button flips first; then "pressed".
	internal void Click()
	{
		if (Disabled) return;
		if (ToggleMode) ButtonPressed = !ButtonPressed;
		EmitSignal("pressed");
	}
}

public partial class Button : BaseButton
{
	[Stored] public string Text { get; set; } = "";
}

public partial class CheckButton : Button
{
	public CheckButton() => ToggleMode = true;
}

public partial class Range : Control
{
	public delegate void ValueChangedEventHandler(double value);

	private double _value;

	public event ValueChangedEventHandler ValueChanged
	{
		add => AddSignalHandler("value_changed", value);
		remove => RemoveSignalHandler("value_changed", value);
	}

	[Stored] public double MinValue { get; set; }
	[Stored] public double MaxValue { get; set; } = 100;
	[Stored] public double Step { get; set; } = 1;

	// Setting the value, from code too, clamps it, rounds it to the step and tells the listeners.
	[Stored]
	public double Value
	{
		get => _value;
		set
		{
			double clamped = Math.Clamp(value, MinValue, MaxValue);
			if (Step > 0) clamped = MinValue + Math.Round((clamped - MinValue) / Step) * Step;
			if (clamped == _value) return;
			_value = clamped;
			EmitSignal("value_changed", clamped);
		}
	}
}

public partial class HSlider : Range
{
}

public partial class TextureProgressBar : Range
{
}

public partial class CanvasLayer : Node
{
	[Stored] public bool Visible { get; set; } = true;
}
