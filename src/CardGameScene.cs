/*
 * Lets the server peer generate a random number and shows it on every peer's label through an RPC.
 */
using Godot;
using System;

public partial class CardGameScene : Node
{
	[Export] public Label InfoLabel;
	[Export] public Button GenerateButton;

	public override void _Ready()
	{
		GenerateButton.Pressed += OnGeneratePressed;
		if (!Multiplayer.IsServer())
		{
			GenerateButton.Disabled = true;
		}
	}

	private void OnGeneratePressed()
	{
		var rng = new Random();
		int number = rng.Next(1000, 9999);
		
		// RPC to all peers
		SyncNumber(number);
		// Rpc does not run the method on the sender, so the direct call above updates the local
		// label.
		Rpc(nameof(SyncNumber), number);
	}

	[Rpc(MultiplayerApi.RpcMode.Authority)]
	private void SyncNumber(int number)
	{
		InfoLabel.Text = $"Synced Number: {number}";
	}
}
