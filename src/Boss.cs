/*
 * The boss the players fight. It starts at MaxHealth, takes damage from the card effects (which run
 * on the server, so every hit sends the new health on to the other peers), and is alive while its
 * health is above 0. Each risk decision adds the risk level to its Rage. PlayCard draws a random
 * boss card of its stage: stage 1, or stage 2 once its health is below half.
 */
using Godot;
using System;
using System.Collections.Generic;

public partial class Boss : Node2D
{
	private const string BossCardsPath = "res://assets/Cards/BossCardResources/";

	[Export] public int MaxHealth = 100;
	[Export] public Label HealthLabel;

	public int CurrentHealth { get; private set; }
	public int Rage { get; private set; }

	public override void _Ready()
	{
		SetHealth(MaxHealth);
	}

	public bool IsAlive() => CurrentHealth > 0;

	public void TakeDamage(int amount)
	{
		SetHealth(Math.Max(CurrentHealth - amount, 0));
		Rpc(nameof(SetHealth), CurrentHealth);
	}

	[Rpc(MultiplayerApi.RpcMode.Authority)]
	private void SetHealth(int health)
	{
		CurrentHealth = health;
		HealthLabel.Text = $"{CurrentHealth}/{MaxHealth}";
	}

	public void HandleRiskDecision(int riskLevel)
	{
		Rage += riskLevel;
	}

	public CardData PlayCard()
	{
		int stage = CurrentHealth < MaxHealth / 2 ? 2 : 1;
		var cards = new List<CardData>();

		using var dir = DirAccess.Open(BossCardsPath);
		dir.ListDirBegin();
		string fileName;
		while ((fileName = dir.GetNext()) != "")
		{
			if (GD.Load(BossCardsPath + fileName) is CardData card && card.BossStage == stage)
				cards.Add(card);
		}
		dir.ListDirEnd();

		return cards.Count > 0 ? cards[GD.RandRange(0, cards.Count - 1)] : null;
	}
}
