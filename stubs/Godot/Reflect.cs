// Part of the stand-in engine: what Godot does through its own class database, done here by .NET
// reflection: calling a script's method by name with Variant arguments, setting a property by
// name, and listing the members a scene stores (exports, and the stand-in's built-in properties).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot.StandIn;

// Marks a built-in property that a packed scene keeps, as Godot's storage flag does.
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
internal sealed class StoredAttribute : Attribute
{
}

internal static class Reflect
{
	private const BindingFlags All = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
	private static readonly ConcurrentDictionary<Type, MemberInfo[]> StoredCache = new();

	private static IEnumerable<Type> Hierarchy(Type type)
	{
		for (var t = type; t != null && t != typeof(object); t = t.BaseType) yield return t;
	}

	public static MethodInfo FindMethod(Type type, string name) =>
		Hierarchy(type).SelectMany(t => t.GetMethods(All)).FirstOrDefault(m => m.Name == name);

	public static MemberInfo FindMember(Type type, string name) =>
		Hierarchy(type).SelectMany(t => t.GetMembers(All)).FirstOrDefault(m => m.Name == name && m is FieldInfo or PropertyInfo);

	// The name Godot gives the class: the engine class a script extends.
	public static string EngineClassName(Type type) =>
		Hierarchy(type).First(t => t.Namespace == "Godot").Name;

	public static MemberInfo[] StoredMembers(Type type) => StoredCache.GetOrAdd(type, t => Hierarchy(t)
		.SelectMany(h => h.GetMembers(All))
		.Where(m => m is FieldInfo or PropertyInfo { CanWrite: true }
			&& (m.IsDefined(typeof(ExportAttribute)) || m.IsDefined(typeof(StoredAttribute))))
		.ToArray());

	public static object GetValue(MemberInfo member, object target) =>
		member is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)member).GetValue(target);

	public static void SetValue(MemberInfo member, object target, object value)
	{
		if (member is FieldInfo f) f.SetValue(target, value);
		else ((PropertyInfo)member).SetValue(target, value);
	}

	public static Type MemberType(MemberInfo member) => member is FieldInfo f ? f.FieldType : ((PropertyInfo)member).PropertyType;

	public static void SetMember(object target, string name, Variant value)
	{
		var member = FindMember(target.GetType(), name);
		if (member == null)
		{
			GD.PrintErr($"Property '{name}' not found on {target}.");
			return;
		}
		SetValue(member, target, value.To(MemberType(member)));
	}

	public static void Call(GodotObject target, string method, Variant[] args)
	{
		var info = FindMethod(target.GetType(), method);
		if (info == null) GD.PrintErr($"Method '{method}' not found on {target}.");
		else Invoke(target, info, args, $"method '{method}'");
	}

	// Calls a script method as the engine does: arguments converted to its parameters, missing
	// ones taken from their defaults, and an exception printed as an error instead of ending the game.
	public static object Invoke(object target, MethodInfo method, Variant[] args, string what)
	{
		var parameters = method.GetParameters();
		if (args.Length > parameters.Length || parameters.Skip(args.Length).Any(p => !p.HasDefaultValue))
		{
			GD.PrintErr($"Error calling {what}: expected {parameters.Length} arguments, got {args.Length}.");
			return null;
		}
		try
		{
			var values = parameters.Select((p, i) => i < args.Length ? args[i].To(p.ParameterType) : p.DefaultValue).ToArray();
			return method.Invoke(target, values);
		}
		catch (Exception e)
		{
			App.ReportException(e is TargetInvocationException { InnerException: not null } ? e.InnerException : e);
			return null;
		}
	}
}
