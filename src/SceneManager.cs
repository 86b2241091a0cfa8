/*
 * Autoload that switches between the game's scenes by name: "MainMenu", "Lobby", "Options" and
 * "Game", each at res://scenes/<name>.tscn.
 */
using Godot;

public partial class SceneManager : Node
{
	public void SwitchScene(string sceneName)
	{
		GetTree().ChangeSceneToFile($"res://scenes/{sceneName}.tscn");
	}
}
