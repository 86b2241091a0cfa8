// Stand-in for Godot's resources and their loading: Resource with its path and Duplicate, the
// loader's cache by path, holding no reference as Godot's (res:// is the project folder, user://
// Godot's data folder for it), .tres text resources, .png as Texture2D, .wav as AudioStream, and
// PackedScene.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Godot.StandIn;

namespace Godot;

public partial class Resource : GodotObject
{
	public string ResourcePath { get; set; } = "";

	/// <summary>
	/// The subresources argument is ignored. Only members marked Export or Stored are copied, and
	/// they are copied by reference, so nested resources stay shared. Godot copies them when
	/// subresources is true.
	/// </summary>
	public Resource Duplicate(bool subresources = false)
	{
		var copy = (Resource)Activator.CreateInstance(GetType(), true);
		foreach (var member in Reflect.StoredMembers(GetType()))
			Reflect.SetValue(member, copy, Reflect.GetValue(member, this));
		CopyStateTo(copy);
		return copy;
	}

	internal virtual void CopyStateTo(Resource copy)
	{
	}

	public void TakeOverPath(string path)
	{
		ResourcePath = path;
		App.Current.Resources[path] = new(this);
	}
}

public partial class Texture2D : Resource
{
}

public partial class AudioStream : Resource
{
}

public partial class Material : Resource
{
}

public partial class ShaderMaterial : Material
{
	internal Dictionary<string, Variant> Parameters = new();

	public void SetShaderParameter(StringName param, Variant value) => Parameters[param] = value;

	public Variant GetShaderParameter(StringName param) => Parameters.GetValueOrDefault(param);

	internal override void CopyStateTo(Resource copy) => ((ShaderMaterial)copy).Parameters = new(Parameters);
}

public partial class PackedScene : Resource
{
	public enum GenEditState { Disabled, Instance, Main, MainInherited }

	private Node _template;

	// Keeps a copy of the node and of the nodes it owns, as Godot packs them.
	public Error Pack(Node path)
	{
		_template = SceneCloner.Clone(path, node => node.Owner == path);
		return Error.Ok;
	}

	/// <summary>
	/// editState is ignored here.
	/// </summary>
	public Node Instantiate(GenEditState editState = GenEditState.Disabled) => SceneCloner.Clone(_template);

	public T Instantiate<T>(GenEditState editState = GenEditState.Disabled) where T : class => (T)(object)Instantiate();
}

public static class ResourceLoader
{
	public enum CacheMode { Ignore, Reuse, Replace }

	/// <summary>
	/// typeHint and cacheMode are ignored, so CacheMode.Ignore still returns the cached resource
	/// while it is alive. Godot loads a fresh copy in that mode.
	/// </summary>
	public static T Load<T>(string path, string typeHint = null, CacheMode cacheMode = CacheMode.Reuse) where T : class => LoadResource(path) as T;

	internal static Resource LoadResource(string path)
	{
		var app = App.Current;
		if (!path.Contains("://")) path = "res://" + path;
		if (app.Resources.TryGetValue(path, out var cached) && cached.TryGetTarget(out var resource)) return resource;
		string file = app.Globalize(path);
		if (!File.Exists(file))
		{
			GD.PrintErr($"Resource file not found: {path}.");
			return null;
		}
		// For .png and .wav files, only the file's existence is checked. The result is an empty
		// Texture2D or AudioStream with no pixel or sound data, whereas Godot loads the imported
		// data.
		resource = Path.GetExtension(path) switch
		{
			".tres" => TextResource.Parse(File.ReadAllText(file)),
			".png" => new Texture2D(),
			".wav" => new AudioStream(),
			_ => null,
		};
		if (resource == null)
		{
			GD.PrintErr($"No loader found for resource: {path}.");
			return null;
		}
		resource.TakeOverPath(path);
		return resource;
	}
}

// Copies a node and its children with their stored properties; an exported reference to a node of
// the copied tree points to that node's copy in the new tree.
internal static class SceneCloner
{
	public static Node Clone(Node source, Func<Node, bool> include = null)
	{
		var copies = new Dictionary<Node, Node>();
		var root = Copy(source, include ?? (_ => true), copies);
		foreach (var (original, copy) in copies)
		{
			foreach (var member in Reflect.StoredMembers(original.GetType()))
			{
				if (Reflect.GetValue(member, original) is Node target)
					Reflect.SetValue(member, copy, copies.GetValueOrDefault(target));
			}
			if (original.Owner != null) copy.Owner = copies.GetValueOrDefault(original.Owner);
		}
		return root;
	}

	private static Node Copy(Node source, Func<Node, bool> include, Dictionary<Node, Node> copies)
	{
		var copy = (Node)Activator.CreateInstance(source.GetType(), true);
		copy.Name = source.Name;
		copies[source] = copy;
		foreach (var member in Reflect.StoredMembers(source.GetType()))
		{
			var value = Reflect.GetValue(member, source);
			if (value is not Node) Reflect.SetValue(member, copy, value);
		}
		foreach (var child in source.Children.Where(include))
			copy.AddChild(Copy(child, include, copies));
		return copy;
	}
}

// Reads Godot's text resource format, the part the card data uses: ext_resource (scripts by file
// name, other resources by path), sub_resource, and [resource] with its properties.
internal sealed class TextResource
{
	private readonly string _text;
	private int _pos;
	private readonly Dictionary<string, object> _external = new();
	private readonly Dictionary<string, Resource> _internal = new();

	private TextResource(string text) => _text = text;

	public static Resource Parse(string text) => new TextResource(text).ParseAll();

	private Resource ParseAll()
	{
		Resource result = null;
		SkipSpace();
		while (_pos < _text.Length)
		{
			Expect('[');
			string tag = ReadWord();
			var attributes = new Dictionary<string, object>();
			SkipSpace();
			while (Peek() != ']')
			{
				string key = ReadWord();
				Expect('=');
				attributes[key] = ReadValue();
				SkipSpace();
			}
			Expect(']');
			var properties = new List<(string, object)>();
			SkipSpace();
			while (_pos < _text.Length && Peek() != '[')
			{
				string key = ReadWord();
				Expect('=');
				properties.Add((key, ReadValue()));
				SkipSpace();
			}
			switch (tag)
			{
				case "ext_resource":
					string path = (string)attributes["path"];
					_external[(string)attributes["id"]] = (string)attributes["type"] == "Script"
						? App.FindClass(Path.GetFileNameWithoutExtension(path))
						: ResourceLoader.LoadResource(path);
					break;
				case "sub_resource":
					_internal[(string)attributes["id"]] = Build((string)attributes["type"], properties);
					break;
				case "resource":
					result = Build("Resource", properties);
					break;
			}
		}
		return result;
	}

	private static Resource Build(string typeName, List<(string Key, object Value)> properties)
	{
		var type = properties.FirstOrDefault(p => p.Key == "script").Value as Type ?? App.FindClass(typeName);
		var resource = (Resource)Activator.CreateInstance(type, true);
		foreach (var (key, value) in properties.Where(p => p.Key != "script"))
			Reflect.SetMember(resource, key, Variant.From(value));
		return resource;
	}

	private object ReadValue()
	{
		SkipSpace();
		char c = Peek();
		if (c == '"') return ReadString();
		if (c == '[') return ReadList('[', ']');
		if (char.IsDigit(c) || c == '-')
		{
			int start = _pos;
			while (_pos < _text.Length && (char.IsDigit(Peek()) || "-+.e".Contains(Peek()))) _pos++;
			string number = _text[start.._pos];
			return number.Contains('.') || number.Contains('e')
				? double.Parse(number, System.Globalization.CultureInfo.InvariantCulture)
				: long.Parse(number);
		}
		string word = ReadWord();
		switch (word)
		{
			case "true": return true;
			case "false": return false;
			case "null": return null;
			case "Array":
				if (Peek() == '[') ReadList('[', ']'); // the element type
				Expect('(');
				var items = ReadValue();
				Expect(')');
				return items;
		}
		var args = ReadList('(', ')');
		return word switch
		{
			"ExtResource" => _external[(string)args[0]],
			"SubResource" => _internal[(string)args[0]],
			"Vector2" => new Vector2(Convert.ToSingle(args[0]), Convert.ToSingle(args[1])),
			"Color" => new Color(Convert.ToSingle(args[0]), Convert.ToSingle(args[1]), Convert.ToSingle(args[2]), Convert.ToSingle(args[3])),
			_ => args,
		};
	}

	private List<object> ReadList(char open, char close)
	{
		var items = new List<object>();
		Expect(open);
		SkipSpace();
		while (Peek() != close)
		{
			items.Add(ReadValue());
			SkipSpace();
			if (Peek() == ',') _pos++;
			SkipSpace();
		}
		Expect(close);
		return items;
	}

	private string ReadString()
	{
		Expect('"');
		var text = new System.Text.StringBuilder();
		while (Peek() != '"')
		{
			char c = _text[_pos++];
			if (c == '\\')
			{
				c = _text[_pos++];
				c = c switch { 'n' => '\n', 't' => '\t', _ => c };
			}
			text.Append(c);
		}
		_pos++;
		return text.ToString();
	}

	private string ReadWord()
	{
		SkipSpace();
		int start = _pos;
		while (_pos < _text.Length && (char.IsLetterOrDigit(Peek()) || Peek() is '_' or '/')) _pos++;
		if (start == _pos) throw new FormatException($"Unexpected '{Peek()}' in a text resource at {_pos}.");
		return _text[start.._pos];
	}

	private void Expect(char c)
	{
		SkipSpace();
		if (Peek() != c) throw new FormatException($"Expected '{c}' in a text resource at {_pos}.");
		_pos++;
	}

	private char Peek() => _pos < _text.Length ? _text[_pos] : '\0';

	private void SkipSpace()
	{
		while (_pos < _text.Length && (char.IsWhiteSpace(_text[_pos]) || _text[_pos] == ';'))
		{
			if (_text[_pos] == ';')
				while (_pos < _text.Length && _text[_pos] != '\n') _pos++;
			else
				_pos++;
		}
	}
}
