/*
 * Hidden end-of-match overlay that the caller reveals with a win or loss flag. Revealing it pauses
 * the whole scene tree, and its menu button lifts the pause before loading the main menu scene.
 */
using Godot;

public partial class GameEndScreen : CanvasLayer
{
	private Label _titleLabel;
	private Button _menuButton;
	private GameAudioHandler gameAudioHandler;

	public override void _Ready()
	{
		// Pfade zu deinen Nodes im End-Panel
		_titleLabel = GetNode<Label>("Panel/TitleLabel");
		_menuButton = GetNode<Button>("Panel/MenuButton");
		gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");

		// Am Anfang verstecken
		Visible = false;

		// Button-Signal verbinden: wenn auf den Button gedrückt wird
		_menuButton.Pressed += OnMenuPressed;
	}

	/// <summary>
	/// Muss der Game-Manager aufrufen, wenn das Spiel vorbei ist.
	/// isWin = true  -> Spieler hat gewonnen
	/// isWin = false -> Spieler hat verloren
	/// </summary>
	public void ShowEndScreen(bool isWin)
	{
		_titleLabel.Text = isWin ? "Victory!" : "You Failed";

		// Spiel pausieren, während der Game-Over-Screen zu sehen ist
		GetTree().Paused = true;

		// WICHTIG: CanvasLayer selbst läuft auch im gepausten Zustand weiter
		ProcessMode = Node.ProcessModeEnum.Always;

		// This runs only after pausing and switching this layer to Always, so the button stays
		// clickable while the rest of the tree is frozen.
		Visible = true;
	}

	private void OnMenuPressed()
	{
		// Pause wieder lösen, bevor wir die Szene wechseln
		GetTree().Paused = false;

		// The pause flag lives on the SceneTree, which survives scene changes, so skipping the
		// unpause would leave the main menu frozen.
		GetTree().ChangeSceneToFile("res://scenes/MainMenu.tscn");
	}
}
