// The stand-in's program: `dotnet run --project stubs/Godot [-- --path <dir>]` starts the game as
// `godot --path <dir>` would (the current folder by default), runs 60 frames a second and reads
// typed commands on standard input; the end of the input quits.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Godot.StandIn;

public static class Program
{
	public static int Main(string[] args)
	{
		int index = Array.IndexOf(args, "--path");
		var app = App.Start(index >= 0 && index + 1 < args.Length ? args[index + 1] : ".");
		var input = new BlockingCollection<string>();
		new Thread(() =>
		{
			string line;
			while ((line = Console.ReadLine()) != null) input.Add(line);
			input.CompleteAdding();
		}) { IsBackground = true }.Start();

		var clock = Stopwatch.StartNew();
		long waitUntil = 0;
		while (!app.QuitRequested)
		{
			if (app.Frames >= waitUntil && input.TryTake(out var line))
			{
				var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (words is ["wait", var seconds] && double.TryParse(seconds, CultureInfo.InvariantCulture, out var s))
					waitUntil = app.Frames + (long)Math.Round(s * 60);
				else
					app.Run(line);
			}
			else if (input.IsCompleted && app.Frames >= waitUntil) break;
			else app.Step();
			var due = TimeSpan.FromSeconds(app.Frames / 60.0);
			if (clock.Elapsed < due) Thread.Sleep(due - clock.Elapsed);
			else if (clock.Elapsed - due > TimeSpan.FromSeconds(1)) clock = Stopwatch.StartNew();
		}
		app.Tree.Multiplayer.MultiplayerPeer?.Close();
		return 0;
	}
}
