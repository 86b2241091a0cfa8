// Stand-in for Godot's Object: signals (connected handlers and ToSignal awaiters), deferred calls,
// Set by property name, instance validity, and the attributes the game's scripts use.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Godot.StandIn;

namespace Godot;

/// <summary>
/// Signals keep per-object handler lists and pending awaiters that EmitSignal drains; deferred
/// calls and awaiter continuations are handed to App.Current to run later.
/// </summary>
public enum Error { Ok, CantCreate, Unconfigured, InvalidParameter }

public enum PropertyHint { None, MultilineText }

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ExportAttribute : Attribute
{
	/// <summary>
	/// The hint and hint string are dropped here, whereas Godot's attribute keeps them as its Hint
	/// and HintString properties.
	/// </summary>
	public ExportAttribute(PropertyHint hint = PropertyHint.None, string hintString = "") { }
}

[AttributeUsage(AttributeTargets.Delegate)]
public sealed class SignalAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Class)]
public sealed class GlobalClassAttribute : Attribute
{
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class RpcAttribute : Attribute
{
	public RpcAttribute(MultiplayerApi.RpcMode mode = MultiplayerApi.RpcMode.Authority) => Mode = mode;

	public MultiplayerApi.RpcMode Mode { get; }
	public bool CallLocal { get; init; }
}

public class GodotObject : IDisposable
{
	public class SignalName
	{
	}

	private static ulong _nextId = 1;
	private readonly Dictionary<string, List<Delegate>> _handlers = new();
	private readonly List<(string Signal, SignalAwaiter Awaiter)> _awaiters = new();
	internal readonly ulong InstanceId = _nextId++;
	internal bool Freed;

	protected void AddSignalHandler(string signal, Delegate handler)
	{
		if (handler == null) return;
		if (!_handlers.TryGetValue(signal, out var list)) _handlers[signal] = list = new List<Delegate>();
		list.Add(handler);
	}

	protected void RemoveSignalHandler(string signal, Delegate handler)
	{
		if (_handlers.TryGetValue(signal, out var list)) list.Remove(handler);
	}

	// Calls every connected handler, then wakes every ToSignal awaiter of that signal.
	public Error EmitSignal(StringName signal, params Variant[] args)
	{
		string name = signal;
		if (_handlers.TryGetValue(name, out var list))
		{
			foreach (var handler in list.ToList())
				Reflect.Invoke(handler.Target, handler.Method, args, $"signal '{name}'");
		}
		var waiting = _awaiters.Where(a => a.Signal == name).ToList();
		_awaiters.RemoveAll(a => a.Signal == name);
		foreach (var (_, awaiter) in waiting) awaiter.Complete(args);
		return Error.Ok;
	}

	public SignalAwaiter ToSignal(GodotObject source, StringName signal)
	{
		var awaiter = new SignalAwaiter();
		source._awaiters.Add((signal, awaiter));
		return awaiter;
	}

	public Variant CallDeferred(StringName method, params Variant[] args)
	{
		App.Current.Defer(() => Reflect.Call(this, method, args));
		return default;
	}

	public void Set(StringName property, Variant value) => Reflect.SetMember(this, property, value);

	public static bool IsInstanceValid(GodotObject instance) => instance != null && !instance.Freed;

	/// <summary>
	/// Dispose does nothing in this stub, whereas Godot's Dispose releases the object's native
	/// handle.
	/// </summary>
	public void Dispose()
	{
	}

	public override string ToString() => $"<{Reflect.EngineClassName(GetType())}#{InstanceId}>";
}

// Awaits the next emission of one signal; the code after the await runs on the main loop.
public sealed class SignalAwaiter : INotifyCompletion
{
	private Action _continuation;
	private Variant[] _result;

	public bool IsCompleted { get; private set; }

	public SignalAwaiter GetAwaiter() => this;

	public Variant[] GetResult() => _result;

	public void OnCompleted(Action continuation) => _continuation = continuation;

	internal void Complete(Variant[] args)
	{
		_result = args;
		IsCompleted = true;
		if (_continuation != null) App.Current.Context.Post(_ => _continuation(), null);
	}
}
