// Stand-in for Godot's Variant, StringName, NodePath and the small value types (Color, Vector2,
// Rect2): a plain C# version of what the game's code calls, so that it runs without the engine.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Godot;

public readonly struct Variant : IEquatable<Variant>
{
	public enum Type { Nil, Bool, Int, Float, String, Vector2, Color, StringName, NodePath, Object, Dictionary, Array }

	private readonly object _value;

	public Type VariantType { get; }

	public object Obj => _value;

	private Variant(Type type, object value)
	{
		VariantType = type;
		_value = value;
	}

	// Wraps any value the game passes: numbers, text, nodes, resources, Godot collections and arrays.
	public static Variant From(object value) => value switch
	{
		null => default,
		Variant v => v,
		bool b => new Variant(Type.Bool, b),
		Enum e => new Variant(Type.Int, Convert.ToInt64(e)),
		int or long or short or byte or uint or ulong => new Variant(Type.Int, Convert.ToInt64(value)),
		float or double => new Variant(Type.Float, Convert.ToDouble(value)),
		string s => new Variant(Type.String, s),
		StringName s => new Variant(Type.StringName, s),
		NodePath p => new Variant(Type.NodePath, p),
		Vector2 v => new Variant(Type.Vector2, v),
		Color c => new Variant(Type.Color, c),
		GodotObject o => new Variant(Type.Object, o),
		Collections.Dictionary d => new Variant(Type.Dictionary, d),
		Collections.Array a => new Variant(Type.Array, a),
		Collections.ITypedCollection t => From(t.Underlying),
		System.Collections.IEnumerable list => new Variant(Type.Array, Collections.Array.FromEnumerable(list)),
		_ => throw new ArgumentException($"Variant can't hold a {value.GetType().Name}"),
	};

	// Converts to the C# type a method, property or cast asks for, as Godot's marshalling does.
	public object To(System.Type type)
	{
		if (type == typeof(Variant)) return this;
		if (type == typeof(object)) return _value;
		if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(_value ?? 0L));
		if (type == typeof(string)) return _value switch { null => "", string s => s, double d => d.ToString(CultureInfo.InvariantCulture), _ => _value.ToString() };
		if (type == typeof(bool)) return _value is bool b ? b : Convert.ToDouble(_value ?? 0.0) != 0;
		// Convert.ToInt32 rounds a float to the nearest integer, with ties going to the even one,
		// so 2.7 gives 3 and 2.5 gives 2. The long and uint cases work the same way, while Godot
		// truncates 2.7 to 2.
		if (type == typeof(int)) return Convert.ToInt32(_value ?? 0);
		if (type == typeof(long)) return Convert.ToInt64(_value ?? 0L);
		if (type == typeof(uint)) return Convert.ToUInt32(_value ?? 0);
		if (type == typeof(float)) return Convert.ToSingle(_value ?? 0f);
		if (type == typeof(double)) return Convert.ToDouble(_value ?? 0.0);
		if (type == typeof(StringName)) return _value == null ? null : new StringName(_value.ToString());
		if (type == typeof(NodePath)) return _value == null ? null : new NodePath(_value.ToString());
		if (type == typeof(Collections.Dictionary)) return _value as Collections.Dictionary ?? new Collections.Dictionary();
		if (type == typeof(Collections.Array)) return _value as Collections.Array ?? new Collections.Array();
		if (typeof(Collections.ITypedCollection).IsAssignableFrom(type))
			return _value == null ? null : Activator.CreateInstance(type, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, new[] { _value }, null);
		if (type.IsArray && _value is Collections.Array array)
		{
			var result = System.Array.CreateInstance(type.GetElementType(), array.Count);
			for (int i = 0; i < array.Count; i++) result.SetValue(array[i].To(type.GetElementType()), i);
			return result;
		}
		if (_value == null || type.IsInstanceOfType(_value)) return _value;
		throw new InvalidCastException($"Can't convert a Variant of type {VariantType} to {type.Name}");
	}

	public T As<T>() => (T)To(typeof(T));

	public string AsString() => (string)To(typeof(string));

	public static implicit operator Variant(bool from) => From(from);
	public static implicit operator Variant(int from) => From(from);
	public static implicit operator Variant(long from) => From(from);
	public static implicit operator Variant(float from) => From(from);
	public static implicit operator Variant(double from) => From(from);
	public static implicit operator Variant(string from) => new(Type.String, from ?? "");
	public static implicit operator Variant(StringName from) => From(from);
	public static implicit operator Variant(NodePath from) => From(from);
	public static implicit operator Variant(Color from) => From(from);
	public static implicit operator Variant(Vector2 from) => From(from);
	public static implicit operator Variant(GodotObject from) => From(from);
	public static implicit operator Variant(Collections.Dictionary from) => From(from);
	public static implicit operator Variant(Collections.Array from) => From(from);

	public static explicit operator int(Variant from) => from.As<int>();
	public static explicit operator float(Variant from) => from.As<float>();
	public static explicit operator string(Variant from) => from.As<string>();
	public static explicit operator GodotObject(Variant from) => from.As<GodotObject>();

	/// <summary>
	/// Values of different Variant types never compare equal here, so Int 1 and Float 1.0 differ,
	/// though Godot treats them as equal.
	/// </summary>
	public bool Equals(Variant other) => VariantType == other.VariantType && Equals(_value, other._value);
	public override bool Equals(object obj) => obj is Variant v && Equals(v);
	public override int GetHashCode() => _value?.GetHashCode() ?? 0;

	public override string ToString() => _value switch
	{
		null => "<null>",
		double d => d.ToString(CultureInfo.InvariantCulture),
		bool b => b ? "true" : "false",
		_ => _value.ToString(),
	};
}

public sealed class StringName
{
	private readonly string _name;

	public StringName(string name) => _name = name ?? "";

	public static implicit operator StringName(string from) => from == null ? null : new StringName(from);
	public static implicit operator string(StringName from) => from?._name;

	public override bool Equals(object obj) => obj is StringName s && s._name == _name;
	public override int GetHashCode() => _name.GetHashCode();
	public override string ToString() => _name;
}

public sealed class NodePath
{
	private readonly string _path;

	public NodePath(string path) => _path = path ?? "";

	public bool IsAbsolute() => _path.StartsWith('/');

	internal string[] Names => _path.Split('/', StringSplitOptions.RemoveEmptyEntries);

	public static implicit operator NodePath(string from) => from == null ? null : new NodePath(from);
	public static implicit operator string(NodePath from) => from?._path;

	public override bool Equals(object obj) => obj is NodePath p && p._path == _path;
	public override int GetHashCode() => _path.GetHashCode();
	public override string ToString() => _path;
}

public struct Vector2 : IEquatable<Vector2>
{
	public float X;
	public float Y;

	public Vector2(float x, float y)
	{
		X = x;
		Y = y;
	}

	public static Vector2 Zero => new(0, 0);
	public static Vector2 One => new(1, 1);

	public float Length() => MathF.Sqrt(X * X + Y * Y);

	public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.X + b.X, a.Y + b.Y);
	public static Vector2 operator -(Vector2 a, Vector2 b) => new(a.X - b.X, a.Y - b.Y);
	public static bool operator ==(Vector2 a, Vector2 b) => a.Equals(b);
	public static bool operator !=(Vector2 a, Vector2 b) => !a.Equals(b);

	public bool Equals(Vector2 other) => X == other.X && Y == other.Y;
	public override bool Equals(object obj) => obj is Vector2 v && Equals(v);
	public override int GetHashCode() => HashCode.Combine(X, Y);
	public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({X}, {Y})");
}

public struct Rect2
{
	public Vector2 Position;
	public Vector2 Size;

	public Rect2(Vector2 position, Vector2 size)
	{
		Position = position;
		Size = size;
	}

	public bool HasPoint(Vector2 point) => point.X >= Position.X && point.Y >= Position.Y
		&& point.X < Position.X + Size.X && point.Y < Position.Y + Size.Y;
}

public struct Color : IEquatable<Color>
{
	public float R;
	public float G;
	public float B;
	public float A;

	public Color(float r, float g, float b, float a = 1)
	{
		R = r;
		G = g;
		B = b;
		A = a;
	}

	public bool Equals(Color other) => R == other.R && G == other.G && B == other.B && A == other.A;
	public override bool Equals(object obj) => obj is Color c && Equals(c);
	public override int GetHashCode() => HashCode.Combine(R, G, B, A);
	public override string ToString() => string.Create(CultureInfo.InvariantCulture, $"({R}, {G}, {B}, {A})");
}

public static class Colors
{
	public static Color White => new(1, 1, 1);
	public static Color Yellow => new(1, 1, 0);
}

public static class Mathf
{
	/// <summary>
	/// Math.Clamp throws when min is greater than max, so Clamp(5, 10, 0) throws here, whereas
	/// Godot's Mathf.Clamp returns 10.
	/// </summary>
	public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}
