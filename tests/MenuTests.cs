// The start, the main menu, the options and the sounds.
using System.Text.Json;
using Godot;

public class MenuTests
{
	[Fact]
	public void StartsToTheMainMenuWithItsTwoButtons()
	{
		using var game = new Game();
		// The tree dump names the current scene, then each child indented by two spaces with its
		// text in quotes; the main menu has exactly these two buttons.
		Assert.Equal("MainMenu\n  lobbyButton \"Lobby\"\n  optionsButton \"Options\"\n", game.Run("tree"));
		Assert.NotNull(game.Get<SceneManager>("/root/SceneManager"));
		Assert.NotNull(game.Get<GameAudioHandler>("/root/GameAudioHandler"));
		Assert.NotNull(game.Get<MultiplayerPeerManager>("/root/MultiplayerPeerManager"));
		// The cache holds no reference: the registered scenes must stay after a collection.
		GC.Collect();
		GC.WaitForPendingFinalizers();
		// Options, back and lobby load three scenes in turn, so a scene entry lost in the
		// collection shows up here as a failed switch.
		game.Run("press optionsButton", "press backButton", "press lobbyButton");
		Assert.Equal("Lobby", (string)game.Scene.Name);
	}

	[Theory]
	[InlineData("lobbyButton", "Lobby")]
	[InlineData("optionsButton", "Options")]
	public void MenuButtonsSwitchSceneWithAClick(string button, string scene)
	{
		using var game = new Game();
		string output = game.Run($"press {button}");
		Assert.Equal(scene, (string)game.Scene.Name);
		// A sound's volume is its slider value over 100, so the untouched UI slider plays the
		// click at 1.
		Assert.Contains("[sound] res://assets/Audio/UI/buttonclick.wav volume 1", output);
	}

	[Fact]
	public void OptionsSliderSavesTheVolumeAndANewStartShowsIt()
	{
		string userData;
		using (var game = new Game())
		{
			// The user data directory is kept so the second Game below starts on the same saved
			// settings.
			userData = game.UserData;
			game.Run("press optionsButton", "slide UISFXSlider 40");
			Assert.Contains("UISFXShowText \"40\"", game.Run("tree"));
			var saved = JsonDocument.Parse(File.ReadAllText(Path.Combine(userData, "godot/app_userdata/Awesomecardgame/volume_settings.json")));
			Assert.Equal(40, saved.RootElement.GetProperty("uisfx_volume").GetDouble());
			// The save also holds the untouched SFX slider at 100.
			Assert.Equal(100, saved.RootElement.GetProperty("sfx_volume").GetDouble());
			// The new value applies at once: the back click already plays at 40 / 100 = 0.4.
			Assert.Contains("buttonclick.wav volume 0.4", game.Run("press backButton"));
			Assert.Equal("MainMenu", (string)game.Scene.Name);
		}
		// This Game starts after the first one is disposed and reads the saved file, so the
		// options show 40 without any slide.
		using (var game = new Game(userData))
		{
			game.Run("press optionsButton");
			Assert.Contains("UISFXSlider value=40\n  UISFXShowText \"40\"", game.Run("tree"));
			Assert.Contains("sfxSlider value=100", game.Run("tree"));
		}
	}

	[Fact]
	public void EachSoundKeyPlaysItsFileAtTheSavedVolume()
	{
		using var game = new Game();
		game.Run("press optionsButton", "slide sfxSlider 30", "slide musicSlider 60");
		var audio = game.Get<GameAudioHandler>("/root/GameAudioHandler");
		// Pressing the options button already wrote a click, so only output after this index is
		// compared.
		int start = game.Output.Length;
		foreach (var key in new[] { "shuffle", "drawcard", "bosscardreveal", "flipcard" }) audio.PlaySFX(key);
		audio.PlayMusic("victory");
		audio.PlayMusic("defeat");
		audio.PlayUISFX("buttonclick");
		audio.PlayUISFX("error");
		Assert.Equal(
			"[sound] res://assets/Audio/SFX/shuffle.wav volume 0.3\n[sound] res://assets/Audio/SFX/drawcard.wav volume 0.3\n" +
			"[sound] res://assets/Audio/SFX/bosscardreveal.wav volume 0.3\n[sound] res://assets/Audio/SFX/flipcard.wav volume 0.3\n" +
			"[sound] res://assets/Audio/Music/victory.wav volume 0.6\n[sound] res://assets/Audio/Music/defeat.wav volume 0.6\n" +
			"[sound] res://assets/Audio/UI/buttonclick.wav volume 1\n[sound] res://assets/Audio/UI/error.wav volume 1\n",
			game.Output[start..]);
	}
}
