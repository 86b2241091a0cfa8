/*
 * Autoload that switches between the game's scenes by name: "MainMenu", "Lobby", "Options" and
 * "Game", each at res://scenes/<name>.tscn. When it is ready it registers the scenes that Layouts
 * builds.
 */
using Godot;

public partial class SceneManager : Node
{
	public override void _Ready()
	{
		Layouts.Register();
	}

	public void SwitchScene(string sceneName)
	{
		GetTree().ChangeSceneToFile($"res://scenes/{sceneName}.tscn");
	}
}
