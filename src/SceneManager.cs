/*
 * Autoload that switches between the game's scenes by name: "MainMenu", "Lobby", "Options" and
 * "Game", each at res://scenes/<name>.tscn. When it is made it registers the scenes that Layouts
 * builds.
 */
using Godot;

public partial class SceneManager : Node
{
	// Godot makes an autoload before it loads the main scene, and its cache holds no reference:
	// the scenes are registered when this is made and kept here.
	private readonly PackedScene[] _scenes = Layouts.Register();

	public void SwitchScene(string sceneName)
	{
		GetTree().ChangeSceneToFile($"res://scenes/{sceneName}.tscn");
	}
}
