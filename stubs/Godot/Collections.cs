// Stand-in for Godot.Collections: Array and Dictionary hold Variants (a Dictionary keeps its keys in
// insertion order, as Godot's does); the typed Array<T> and Dictionary<TKey, TValue> are views over
// an untyped one, converting on the way in and out.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Godot.Collections;

internal interface ITypedCollection
{
	object Underlying { get; }
}

public sealed class Array : IList<Variant>
{
	private readonly List<Variant> _items = new();

	internal static Array FromEnumerable(IEnumerable values)
	{
		var array = new Array();
		foreach (var value in values) array.Add(Variant.From(value));
		return array;
	}

	public Variant this[int index]
	{
		get => _items[index];
		set => _items[index] = value;
	}

	public int Count => _items.Count;
	/// <summary>
	/// IsReadOnly is fixed at false in this stub and the stub has no MakeReadOnly, while Godot's
	/// Array reports true once MakeReadOnly has been called on it.
	/// </summary>
	public bool IsReadOnly => false;
	public void Add(Variant item) => _items.Add(item);
	public void Clear() => _items.Clear();
	public bool Contains(Variant item) => _items.Contains(item);
	public void CopyTo(Variant[] array, int arrayIndex) => _items.CopyTo(array, arrayIndex);
	public IEnumerator<Variant> GetEnumerator() => _items.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	public int IndexOf(Variant item) => _items.IndexOf(item);
	public void Insert(int index, Variant item) => _items.Insert(index, item);
	public bool Remove(Variant item) => _items.Remove(item);
	public void RemoveAt(int index) => _items.RemoveAt(index);

	public override string ToString() => "[" + string.Join(", ", _items) + "]";
}

public sealed class Array<T> : IList<T>, ITypedCollection
{
	private readonly Array _array;

	public Array() => _array = new Array();

	internal Array(Array array) => _array = array;

	object ITypedCollection.Underlying => _array;

	public T this[int index]
	{
		get => _array[index].As<T>();
		set => _array[index] = Variant.From(value);
	}

	public int Count => _array.Count;
	public bool IsReadOnly => false;
	public void Add(T item) => _array.Add(Variant.From(item));
	public void Clear() => _array.Clear();
	public bool Contains(T item) => _array.Contains(Variant.From(item));
	public void CopyTo(T[] array, int arrayIndex) => _array.Select(v => v.As<T>()).ToArray().CopyTo(array, arrayIndex);
	public IEnumerator<T> GetEnumerator() => _array.Select(v => v.As<T>()).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	public int IndexOf(T item) => _array.IndexOf(Variant.From(item));
	public void Insert(int index, T item) => _array.Insert(index, Variant.From(item));
	public bool Remove(T item) => _array.Remove(Variant.From(item));
	public void RemoveAt(int index) => _array.RemoveAt(index);

	public static implicit operator Variant(Array<T> from) => Variant.From(from);
	public static explicit operator Array<T>(Variant from) => from.As<Array<T>>();

	public override string ToString() => _array.ToString();
}

public sealed class Dictionary : IDictionary<Variant, Variant>
{
	private readonly OrderedDictionary<Variant, Variant> _entries = new();

	public Variant this[Variant key]
	{
		get => _entries.TryGetValue(key, out var value) ? value : throw new KeyNotFoundException($"The key {key} was not found in the dictionary.");
		set => _entries[key] = value;
	}

	public ICollection<Variant> Keys => _entries.Keys;
	public ICollection<Variant> Values => _entries.Values;
	public int Count => _entries.Count;
	public bool IsReadOnly => false;
	public void Add(Variant key, Variant value) => _entries.Add(key, value);
	public void Add(KeyValuePair<Variant, Variant> item) => _entries.Add(item.Key, item.Value);
	public void Clear() => _entries.Clear();
	public bool Contains(KeyValuePair<Variant, Variant> item) => _entries.Contains(item);
	public bool ContainsKey(Variant key) => _entries.ContainsKey(key);
	public void CopyTo(KeyValuePair<Variant, Variant>[] array, int arrayIndex) => ((ICollection<KeyValuePair<Variant, Variant>>)_entries).CopyTo(array, arrayIndex);
	public IEnumerator<KeyValuePair<Variant, Variant>> GetEnumerator() => _entries.GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	public bool Remove(Variant key) => _entries.Remove(key);
	public bool Remove(KeyValuePair<Variant, Variant> item) => ((ICollection<KeyValuePair<Variant, Variant>>)_entries).Remove(item);
	public bool TryGetValue(Variant key, out Variant value) => _entries.TryGetValue(key, out value);

	public override string ToString() => "{ " + string.Join(", ", _entries.Select(e => $"{e.Key}: {e.Value}")) + " }";
}

public sealed class Dictionary<TKey, TValue> : IDictionary<TKey, TValue>, ITypedCollection
{
	private readonly Dictionary _dictionary;

	public Dictionary() => _dictionary = new Dictionary();

	internal Dictionary(Dictionary dictionary) => _dictionary = dictionary;

	object ITypedCollection.Underlying => _dictionary;

	public TValue this[TKey key]
	{
		get => _dictionary[Variant.From(key)].As<TValue>();
		set => _dictionary[Variant.From(key)] = Variant.From(value);
	}

	public ICollection<TKey> Keys => _dictionary.Keys.Select(k => k.As<TKey>()).ToList();
	public ICollection<TValue> Values => _dictionary.Values.Select(v => v.As<TValue>()).ToList();
	public int Count => _dictionary.Count;
	public bool IsReadOnly => false;
	public void Add(TKey key, TValue value) => _dictionary.Add(Variant.From(key), Variant.From(value));
	public void Add(KeyValuePair<TKey, TValue> item) => Add(item.Key, item.Value);
	public void Clear() => _dictionary.Clear();
	public bool Contains(KeyValuePair<TKey, TValue> item) => TryGetValue(item.Key, out var value) && Equals(value, item.Value);
	public bool ContainsKey(TKey key) => _dictionary.ContainsKey(Variant.From(key));
	public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) => this.AsEnumerable().ToArray().CopyTo(array, arrayIndex);
	public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => _dictionary.Select(e => KeyValuePair.Create(e.Key.As<TKey>(), e.Value.As<TValue>())).GetEnumerator();
	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
	public bool Remove(TKey key) => _dictionary.Remove(Variant.From(key));
	public bool Remove(KeyValuePair<TKey, TValue> item) => Contains(item) && Remove(item.Key);

	public bool TryGetValue(TKey key, out TValue value)
	{
		bool found = _dictionary.TryGetValue(Variant.From(key), out var variant);
		value = found ? variant.As<TValue>() : default;
		return found;
	}

	public static implicit operator Variant(Dictionary<TKey, TValue> from) => Variant.From(from);
	public static explicit operator Dictionary<TKey, TValue>(Variant from) => from.As<Dictionary<TKey, TValue>>();

	public override string ToString() => _dictionary.ToString();
}
