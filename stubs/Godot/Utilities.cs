// Stand-in for Godot's utility classes the game calls: GD, Json, FileAccess, DirAccess, Time and
// RandomNumberGenerator, and for the nodes that need no window: AnimationPlayer, AudioStreamPlayer
// (a sound that plays is written out as a line), Area2D with its shapes, and the input events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Godot.StandIn;

namespace Godot;

public static class GD
{
	private static readonly Random Random = new();

	public static void Print(string what) => Console.WriteLine(what);

	public static void Print(params object[] what) => Console.WriteLine(string.Concat(what.Select(w => w is double d ? Variant.From(d).ToString() : w?.ToString())));

	public static void PrintErr(string what) => Console.Error.WriteLine(what);

	public static void PushError(string message) => Console.Error.WriteLine("ERROR: " + message);

	public static uint Randi() => (uint)Random.NextInt64(0, 1L << 32);

	public static int RandRange(int from, int to) => Random.Next(from, to + 1);

	public static Resource Load(string path) => ResourceLoader.LoadResource(path);

	public static T Load<T>(string path) where T : class => ResourceLoader.LoadResource(path) as T;
}

public partial class RandomNumberGenerator : GodotObject
{
	private Random _random = new();

	public void Randomize() => _random = new Random();

	public int RandiRange(int from, int to) => _random.Next(from, to + 1);
}

/// <summary>
/// Godot reads the real clock for GetTicksMsec, but here 90 frames give 90 * 1000 / 60 = 1500
/// however much time has passed.
/// </summary>
public static class Time
{
	// Time since the start, counted in frames of 1/60 s as the stand-in runs them.
	public static ulong GetTicksMsec() => (ulong)(App.Current.Frames * 1000 / 60);
}

public static class Json
{
	/// <summary>
	/// fullPrecision is ignored. A whole double such as 3 is written as 3.0, and other doubles are
	/// written in round-trip form.
	/// </summary>
	public static string Stringify(Variant data, string indent = "", bool sortKeys = true, bool fullPrecision = false)
	{
		var text = new StringBuilder();
		Write(data, "");
		return text.ToString();

		void Write(Variant value, string current)
		{
			string inner = current + indent;
			string newline = indent == "" ? "" : "\n";
			switch (value.Obj)
			{
				case Collections.Dictionary dictionary:
					var entries = sortKeys ? dictionary.OrderBy(e => e.Key.ToString(), StringComparer.Ordinal) : dictionary.AsEnumerable();
					text.Append('{').Append(newline);
					bool first = true;
					foreach (var (key, item) in entries)
					{
						if (!first) text.Append(',').Append(newline);
						first = false;
						text.Append(inner).Append(JsonSerializer.Serialize(key.ToString())).Append(indent == "" ? ":" : ": ");
						Write(item, inner);
					}
					text.Append(newline).Append(current).Append('}');
					break;
				case Collections.Array array:
					text.Append('[').Append(newline);
					for (int i = 0; i < array.Count; i++)
					{
						if (i > 0) text.Append(',').Append(newline);
						text.Append(inner);
						Write(array[i], inner);
					}
					text.Append(newline).Append(current).Append(']');
					break;
				case double d:
					text.Append(d == Math.Floor(d) && Math.Abs(d) < 1e15 ? d.ToString("0.0", CultureInfo.InvariantCulture) : d.ToString("R", CultureInfo.InvariantCulture));
					break;
				case null:
					text.Append("null");
					break;
				case bool or long:
					text.Append(value.ToString());
					break;
				default:
					text.Append(JsonSerializer.Serialize(value.ToString()));
					break;
			}
		}
	}

	// Numbers come back as floats, as in Godot.
	public static Variant ParseString(string jsonString)
	{
		try
		{
			using var document = JsonDocument.Parse(jsonString);
			return Convert(document.RootElement);
		}
		catch (JsonException e)
		{
			GD.PrintErr("JSON parse error: " + e.Message);
			return default;
		}

		static Variant Convert(JsonElement element) => element.ValueKind switch
		{
			JsonValueKind.Object => Variant.From(element.EnumerateObject().Aggregate(new Collections.Dictionary(), (d, p) => { d[p.Name] = Convert(p.Value); return d; })),
			JsonValueKind.Array => Variant.From(element.EnumerateArray().Aggregate(new Collections.Array(), (a, v) => { a.Add(Convert(v)); return a; })),
			JsonValueKind.String => element.GetString(),
			JsonValueKind.Number => element.GetDouble(),
			JsonValueKind.True => true,
			JsonValueKind.False => false,
			_ => default,
		};
	}
}

public partial class FileAccess : GodotObject
{
	public enum ModeFlags { Read = 1, Write = 2, ReadWrite = 3, WriteRead = 7 }

	private string _file;

	public static bool FileExists(string path) => File.Exists(App.Current.Globalize(path));

	/// <summary>
	/// Any mode with the Write bit empties the file, ReadWrite included, and missing folders are
	/// created. Godot's ReadWrite keeps the contents and fails on a missing file, and Godot creates
	/// no folders.
	/// </summary>
	public static FileAccess Open(string path, ModeFlags flags)
	{
		string file = App.Current.Globalize(path);
		if (flags == ModeFlags.Read && !File.Exists(file)) return null;
		if (flags.HasFlag(ModeFlags.Write))
		{
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "");
		}
		return new FileAccess { _file = file };
	}

	/// <summary>
	/// Each call appends at the end of the file on disk, because no cursor is kept as in Godot.
	/// </summary>
	public bool StoreString(string @string)
	{
		File.AppendAllText(_file, @string);
		return true;
	}

	public string GetAsText(bool skipCr = false) => File.ReadAllText(_file);
}

public partial class DirAccess : GodotObject
{
	private string _dir;
	private Queue<string> _entries;

	public static DirAccess Open(string path)
	{
		string dir = App.Current.Globalize(path);
		return Directory.Exists(dir) ? new DirAccess { _dir = dir } : null;
	}

	public Error ListDirBegin()
	{
		_entries = new Queue<string>(Directory.EnumerateFileSystemEntries(_dir).Select(Path.GetFileName).Order(StringComparer.Ordinal));
		return Error.Ok;
	}

	public string GetNext() => _entries.Count > 0 ? _entries.Dequeue() : "";

	public void ListDirEnd() => _entries = null;
}

public partial class Animation : Resource
{
}

public partial class AnimationLibrary : Resource
{
	[Stored] internal Dictionary<string, Animation> Animations = new();

	public Error AddAnimation(StringName name, Animation animation)
	{
		Animations[name] = animation;
		return Error.Ok;
	}
}

public partial class AnimationPlayer : Node
{
	[Stored] internal Dictionary<string, AnimationLibrary> Libraries = new();

	public string CurrentAnimation { get; private set; } = "";

	public Error AddAnimationLibrary(StringName name, AnimationLibrary library)
	{
		Libraries = new(Libraries) { [name] = library };
		return Error.Ok;
	}

	// Animations are blank here, so one that exists has played as soon as it starts.
	public void Play(StringName name = null, double customBlend = -1, float customSpeed = 1, bool fromEnd = false)
	{
		// No animation_finished signal is emitted, and CurrentAnimation keeps the name afterwards,
		// whereas Godot clears it once the animation ends.
		string[] parts = ((string)name).Contains('/') ? ((string)name).Split('/') : new string[] { "", name };
		if (Libraries.TryGetValue(parts[0], out var library) && library.Animations.ContainsKey(parts[1]))
			CurrentAnimation = name;
		else
			GD.PrintErr($"Animation not found: {name}.");
	}
}

public partial class AudioStreamPlayer : Node
{
	public AudioStream Stream { get; set; }

	public float VolumeLinear { get; set; } = 1;

	/// <summary>
	/// fromPosition is ignored and no audio plays; only the line is written.
	/// </summary>
	public void Play(float fromPosition = 0) =>
		Console.WriteLine(string.Create(CultureInfo.InvariantCulture, $"[sound] {Stream?.ResourcePath} volume {VolumeLinear:0.###}"));
}

public partial class Shape2D : Resource
{
}

public partial class RectangleShape2D : Shape2D
{
	[Stored] public Vector2 Size { get; set; } = new(20, 20);
}

public partial class CollisionShape2D : Node2D
{
	[Stored] public Shape2D Shape { get; set; }
}

public partial class Area2D : Node2D
{
	[Stored] public uint CollisionLayer { get; set; } = 1;

	// Whether a rectangle shape of this area, centred on its shape node, holds the point.
	internal bool Contains(Vector2 point) => Children.OfType<CollisionShape2D>().Any(shape => shape.Shape is RectangleShape2D rect
		&& new Rect2(shape.GlobalPosition - new Vector2(rect.Size.X / 2, rect.Size.Y / 2), rect.Size).HasPoint(point));
}

public enum MouseButton { None, Left, Right, Middle }

public partial class InputEvent : Resource
{
}

public partial class InputEventMouse : InputEvent
{
	public Vector2 Position { get; set; }
}

public partial class InputEventMouseButton : InputEventMouse
{
	public MouseButton ButtonIndex { get; set; }
	public bool Pressed { get; set; }
}

public partial class InputEventMouseMotion : InputEventMouse
{
	public Vector2 Relative { get; set; }
}
