/*
 * Options screen that ties three volume sliders to their value labels and to volumes saved and
 * applied through the autoloaded GameAudioHandler, and goes back to the main menu. _Ready
 * subscribes the slider handlers before loading saved volumes into the sliders.
 */
using Godot;

public partial class Options : Node {
#pragma warning disable 649
    // We assign this in the inspector
    [Export]
    public Button backButton;

    [Export]
    public HSlider sfxSlider, musicSlider, UISFXSlider;
    [Export]
    public Label sfxShowText, musicShowText, UISFXShowText;
#pragma warning restore 649

    /// <summary>
    /// These IDs tell GameAudioHandler which volume channel to save and apply.
    /// </summary>
    private const string sfxID = "SFX";
    private const string musicID = "Music";
    private const string UISFXID = "UISFX";

    private GameAudioHandler gameAudioHandler;

    public override void _Ready() {
        gameAudioHandler = GetNode<GameAudioHandler>("/root/GameAudioHandler");
        backButton.Pressed += OnBackPressed;
        sfxSlider.ValueChanged += SetSFXText;
        musicSlider.ValueChanged += SetMusicText;
        UISFXSlider.ValueChanged += SetUISFXText;
        // Runs after the subscriptions, so assigning loaded values to the sliders can trigger the
        // handlers to refresh the labels and volumes.
        LoadStartForOptions();
    }

    private void OnBackPressed() {
        var sceneManager = (SceneManager)GetNode("/root/SceneManager");
        sceneManager.SwitchScene("MainMenu");
        gameAudioHandler.PlayUISFX("buttonclick");
    }

    private void SetSFXText(double amount) {
        // The "0" format rounds to a whole number, so 72.6 shows as "73".
        sfxShowText.Text = amount.ToString("0");
        gameAudioHandler.SaveVolume(amount, sfxID);
        gameAudioHandler.SetVolume(sfxID);
    }

    private void SetMusicText(double amount) {
        musicShowText.Text = amount.ToString("0");
        gameAudioHandler.SaveVolume(amount, musicID);
        gameAudioHandler.SetVolume(musicID);
    }

    private void SetUISFXText(double amount) {
        UISFXShowText.Text = amount.ToString("0");
        gameAudioHandler.SaveVolume(amount, UISFXID);
        gameAudioHandler.SetVolume(UISFXID);
    }

    private void LoadStartForOptions() {
        var loadedData = gameAudioHandler.LoadVolume();
        // The loaded data is looked up by these lowercase keys, not by the ID constants.
        sfxSlider.Value = loadedData["sfx_volume"];
        musicSlider.Value = loadedData["music_volume"];
        UISFXSlider.Value = loadedData["uisfx_volume"];
    }
}
