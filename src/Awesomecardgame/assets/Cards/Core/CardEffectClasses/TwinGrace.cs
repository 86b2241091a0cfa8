using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class TwinGrace : CardEffect
{
	[Export] public int HealingAmount = 6;

	public override void Apply(EffectContext context)
	{
		Player randomPlayerA = context.Players[context.RNG.Next(context.Players.Count)];
		Player randomPlayerB = context.Players[context.RNG.Next(context.Players.Count-1)];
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
