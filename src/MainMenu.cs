/*
 * Connects both buttons in _Ready to handlers that each fetch the root SceneManager, switch to a
 * named scene, then play a click through the audio handler cached at startup.
 */
using Godot;

public partial class MainMenu : Node
{
    [Export]
    public Button lobbyButton;
    [Export]
    public Button optionsButton;
    GameAudioHandler gameAudioHandler;

    public override void _Ready()
    {
        // Cached once here; both handlers depend on _Ready having run first.
        gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");

        lobbyButton.Pressed += OnLobbyPressed;
        optionsButton.Pressed += OnOptionsPressed;
    }

    private void OnLobbyPressed()
    {
        SceneManager sceneManager = (SceneManager)GetNode("/root/SceneManager");
        sceneManager.SwitchScene("Lobby");
        gameAudioHandler.PlayUISFX("buttonclick");
    }

    private void OnOptionsPressed()
    {
        SceneManager sceneManager = (SceneManager)GetNode("/root/SceneManager");
        sceneManager.SwitchScene("Options");
        gameAudioHandler.PlayUISFX("buttonclick");
    }
}
