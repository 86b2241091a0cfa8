using Godot;
using Godot.Collections;

public partial class GameAudioHandler : Node
{
	/// <summary>
	/// One player per channel, so a sound on one channel does not cut off another, but a new sound
	/// on the same channel replaces the one playing.
	/// </summary>
	private AudioStreamPlayer sfxStreamPlayer;
	private AudioStreamPlayer musicStreamPlayer;
	private AudioStreamPlayer uisfxStreamPlayer;
	private AudioStream sfxStream;
	private AudioStream musicStream;
	private AudioStream uisfxStream;

	/// <summary>
	/// Keys are the names passed to PlaySFX, and each value is a resource path that is loaded again
	/// on every play.
	/// </summary>
	[Export] private Dictionary<string, string> SFXFiles = new()
	{
		{"shuffle", "res://assets/Audio/SFX/shuffle.wav"},
		{"drawcard", "res://assets/Audio/SFX/drawcard.wav"},
		{"bosscardreveal", "res://assets/Audio/SFX/bosscardreveal.wav"},
		{"flipcard", "res://assets/Audio/SFX/flipcard.wav"}
	};
	[Export] private Dictionary<string, string> MusicFiles = new()
	{
		{"victory", "res://assets/Audio/Music/victory.wav"},
		{"defeat", "res://assets/Audio/Music/defeat.wav"}
	};
	[Export] private Dictionary<string, string> UISFXFiles = new()
	{
		{"buttonclick", "res://assets/Audio/UI/buttonclick.wav"},
		{"error", "res://assets/Audio/UI/error.wav"}
	};

	// settings path
	const string SavePath = "user://volume_settings.json";

	// dicitonary for settings
	private Dictionary<string, double> defaultSettings = new()
	{
		{"sfx_volume", 100},
		{"music_volume", 100},
		{"uisfx_volume", 100}
	};

	public override void _Ready()
	{
		// This only logs an error for each null dictionary, and setup carries on.
		CheckSoundFileDicts();

		// creating audios
		sfxStreamPlayer = new AudioStreamPlayer();
		musicStreamPlayer = new AudioStreamPlayer();
		uisfxStreamPlayer = new AudioStreamPlayer();

		// adding them as chile
		AddChild(sfxStreamPlayer);
		AddChild(musicStreamPlayer);
		AddChild(uisfxStreamPlayer);

		// This must come after the players are created, because it sets their volumes.
		SetStartVolume();
	}

	public void PlaySFX(string sfx)
	{
		// loading audio
		sfxStream = GD.Load<AudioStream>(SFXFiles[sfx]);
		sfxStreamPlayer.Stream = sfxStream;
		sfxStreamPlayer.Play();
	}

	public void PlayMusic(string music)
	{
		// loading audio
		musicStream = GD.Load<AudioStream>(MusicFiles[music]);
		musicStreamPlayer.Stream = musicStream;
		musicStreamPlayer.Play();
	}

	public void PlayUISFX(string uisfx)
	{
		// loading audio
		uisfxStream = GD.Load<AudioStream>(UISFXFiles[uisfx]);
		uisfxStreamPlayer.Stream = uisfxStream;
		uisfxStreamPlayer.Play();
	}

	/// <summary>
	/// type is "SFX", "Music" or "UISFX", and any other value leaves the data unchanged but still
	/// rewrites the file. When no file exists, LoadVolume returns defaultSettings itself, so the
	/// new value is written into that dictionary as well.
	/// </summary>
	public void SaveVolume(double value, string type)
	{
		Dictionary<string, double> jsonData = LoadVolume();
		if (type.Equals("SFX"))
		{
			if (jsonData["sfx_volume"].Equals(value)) { }
			else { jsonData["sfx_volume"] = value; }

		}
		if (type.Equals("Music"))
		{
			if (jsonData["music_volume"].Equals(value)) { }
			else { jsonData["music_volume"] = value; }
		}

		if (type.Equals("UISFX"))
		{
			if (jsonData["uisfx_volume"].Equals(value)) { }
			else { jsonData["uisfx_volume"] = value; }
		}

		// Convert to JSON string with indentation
		string jsonString = Json.Stringify(jsonData, "", true);

		using (var file = FileAccess.Open(SavePath, FileAccess.ModeFlags.Write))
		{
			file.StoreString(jsonString);
		}
	}

	public Dictionary<string, double> LoadVolume()
	{
		if (!FileAccess.FileExists(SavePath))
			return defaultSettings;

		// Reads and parses the whole file, and the keys must match those in defaultSettings
		// because callers index them directly.
		using var file = FileAccess.Open(SavePath, FileAccess.ModeFlags.Read);
		string content = file.GetAsText();

		var parsed = Json.ParseString(content);
		Dictionary<string, double> jsonData = (Dictionary<string, double>)parsed;
		return jsonData;
	}

	public void SetVolume(string volume_type)
	{
		Dictionary<string, double> jsonData = LoadVolume();
		if (volume_type.Equals("SFX"))
		{
			// The stored 0–100 value becomes linear gain, so 50 gives 0.5.
			sfxStreamPlayer.VolumeLinear = (float)jsonData["sfx_volume"] / 100;
		}
		if (volume_type.Equals("Music"))
		{
			musicStreamPlayer.VolumeLinear = (float)jsonData["music_volume"] / 100;
		}
		if (volume_type.Equals("UISFX"))
		{
			uisfxStreamPlayer.VolumeLinear = (float)jsonData["uisfx_volume"] / 100;
		}
	}

	private void SetStartVolume()
	{
		Dictionary<string, double> jsonData = LoadVolume();
		sfxStreamPlayer.VolumeLinear = (float)jsonData["sfx_volume"] / 100;
		musicStreamPlayer.VolumeLinear = (float)jsonData["music_volume"] / 100;
		uisfxStreamPlayer.VolumeLinear = (float)jsonData["uisfx_volume"] / 100;
	}

	/// <summary>
	/// Checks only for null, so an empty dictionary passes.
	/// </summary>
	private void CheckSoundFileDicts()
	{
		if (SFXFiles == null)
		{
			GD.PrintErr("Please Load SFX Keys/Paths! GameAudioHandler.tscn --> Inspector --> Fill Export Areas!");
		}

		if (MusicFiles == null)
		{
			GD.PrintErr("Please Load Music Keys/Paths! GameAudioHandler.tscn --> Inspector --> Fill Export Areas!");
		}

		if (UISFXFiles == null)
		{
			GD.PrintErr("Please Load UISFX Keys/Paths! GameAudioHandler.tscn --> Inspector --> Fill Export Areas!");
		}
	}
}
