// Stand-in for Godot's C# source generator, limited to signals: for every class that declares
// `[Signal] delegate void XEventHandler(...)`, it adds the event X and the nested SignalName.X,
// so that the game's sources compile against the stand-in engine as they do against GodotSharp.
using System.Linq;
using System.Text;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;

[Generator]
public class SignalGenerator : IIncrementalGenerator
{
	public void Initialize(IncrementalGeneratorInitializationContext context)
	{
		var classes = context.SyntaxProvider.CreateSyntaxProvider(
			(node, _) => node is DelegateDeclarationSyntax d && d.AttributeLists.SelectMany(l => l.Attributes).Any(a => a.Name.ToString() is "Signal" or "Godot.Signal" or "SignalAttribute"),
			(ctx, _) => (INamedTypeSymbol)ctx.SemanticModel.GetDeclaredSymbol(ctx.Node).ContainingSymbol)
			.Collect();

		context.RegisterSourceOutput(classes, (output, symbols) =>
		{
			foreach (var type in symbols.Distinct<INamedTypeSymbol>(SymbolEqualityComparer.Default))
			{
				var handlers = type.GetTypeMembers().Where(t => t.TypeKind == TypeKind.Delegate && t.Name.EndsWith("EventHandler")
					&& t.GetAttributes().Any(a => a.AttributeClass?.Name == "SignalAttribute")).ToList();
				var code = new StringBuilder();
				if (!type.ContainingNamespace.IsGlobalNamespace)
					code.AppendLine($"namespace {type.ContainingNamespace.ToDisplayString()};");
				code.AppendLine($"partial class {type.Name}\n{{");
				code.AppendLine($"\tpublic new class SignalName : {type.BaseType.ToDisplayString()}.SignalName\n\t{{");
				foreach (var handler in handlers)
				{
					var name = handler.Name.Substring(0, handler.Name.Length - "EventHandler".Length);
					code.AppendLine($"\t\tpublic static readonly Godot.StringName {name} = \"{name}\";");
				}
				code.AppendLine("\t}");
				foreach (var handler in handlers)
				{
					var name = handler.Name.Substring(0, handler.Name.Length - "EventHandler".Length);
					code.AppendLine($"\tpublic event {handler.Name} {name}\n\t{{\n\t\tadd => AddSignalHandler(\"{name}\", value);\n\t\tremove => RemoveSignalHandler(\"{name}\", value);\n\t}}");
				}
				code.AppendLine("}");
				output.AddSource($"{type.ToDisplayString()}.Signals.g.cs", code.ToString());
			}
		});
	}
}
