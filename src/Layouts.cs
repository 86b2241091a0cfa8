/*
 * The game's scenes, built in code and registered by SceneManager under the paths the code loads
 * them by. Each holds just the nodes the scripts look up by path or point at with an export, and
 * the labels that show a result to the player.
 */
using Godot;

public static class Layouts
{
	public static void Register()
	{
		Pack("res://scenes/MainMenu.tscn", MainMenu());
		Pack("res://scenes/Options.tscn", Options());
		Pack("res://scenes/Lobby.tscn", Lobby());
	}

	private static void Pack(string path, Node root)
	{
		SetOwner(root, root);
		var scene = new PackedScene();
		scene.Pack(root);
		scene.TakeOverPath(path);
		root.QueueFree();
	}

	private static void SetOwner(Node node, Node owner)
	{
		foreach (var child in node.GetChildren())
		{
			child.Owner = owner;
			SetOwner(child, owner);
		}
	}

	private static T Add<T>(Node parent, string name, T node) where T : Node
	{
		node.Name = name;
		parent.AddChild(node);
		return node;
	}

	private static Node MainMenu()
	{
		var menu = new MainMenu { Name = "MainMenu" };
		menu.lobbyButton = Add(menu, "lobbyButton", new Button { Text = "Lobby" });
		menu.optionsButton = Add(menu, "optionsButton", new Button { Text = "Options" });
		return menu;
	}

	private static Node Options()
	{
		var options = new Options { Name = "Options" };
		options.sfxSlider = Add(options, "sfxSlider", new HSlider());
		options.sfxShowText = Add(options, "sfxShowText", new Label());
		options.musicSlider = Add(options, "musicSlider", new HSlider());
		options.musicShowText = Add(options, "musicShowText", new Label());
		options.UISFXSlider = Add(options, "UISFXSlider", new HSlider());
		options.UISFXShowText = Add(options, "UISFXShowText", new Label());
		options.backButton = Add(options, "backButton", new Button { Text = "Back" });
		return options;
	}

	private static Node Lobby()
	{
		var lobby = new Lobby { Name = "Lobby" };
		lobby.addressInput = Add(lobby, "addressInput", new LineEdit());
		lobby.hostButton = Add(lobby, "hostButton", new Button { Text = "Host" });
		lobby.joinButton = Add(lobby, "joinButton", new Button { Text = "Join" });
		lobby.readyButton = Add(lobby, "readyButton", new Button { Text = "Ready" });
		lobby.backButton = Add(lobby, "backButton", new Button { Text = "Back" });
		lobby.statusLabel = Add(lobby, "statusLabel", new Label());
		lobby.playerList = Add(lobby, "playerList", new VBoxContainer());
		return lobby;
	}
}
