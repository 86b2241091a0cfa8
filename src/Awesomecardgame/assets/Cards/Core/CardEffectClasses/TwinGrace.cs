/*
 * Card effect that heals two randomly chosen players by HealingAmount. Each heal is applied
 * locally and also sent as a Heal RPC, and then the new health values are logged.
 */
using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class TwinGrace : CardEffect
{
	[Export] public int HealingAmount = 6;

	public override void Apply(EffectContext context)
	{
		int indexA = context.RNG.Next(context.Players.Count);
		Player randomPlayerA = context.Players[indexA];
		// The offset 1 + Next(count-1) is always between 1 and count-1. For example, with 3
		// players and indexA=2, B is 0 or 1. With a single player, B is the same as A, so that
		// player is healed twice.
		Player randomPlayerB = context.Players[(indexA + 1 + context.RNG.Next(context.Players.Count-1)) % context.Players.Count];
		randomPlayerA.Heal(HealingAmount);
		randomPlayerA.Rpc("Heal", HealingAmount);
		randomPlayerB.Heal(HealingAmount);
		randomPlayerB.Rpc("Heal", HealingAmount);

		GD.Print("[HEALTH] Twin Grace applied to players: " + randomPlayerA.Name + " and " + randomPlayerB.Name +
				", new health: " + randomPlayerA.Health + " and " + randomPlayerB.Health);
	}

	public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
	{
		if (type == EffectModifyType.HEALING)
		{
			// Only HEALING modifiers change the amount.
			HealingAmount = EffectModifyOperatorHandler.Handle(HealingAmount, effectModifyOperator, value);
		}
	}

	public override void Destroy(EffectContext context)
	{
	}

	public override void ResetToDefault()
	{
	}
}
