/*
 * Card effect that hits the boss twice, dealing DamageAmount each time. Only DAMAGE modifiers
 * change the amount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class TwinBolt : CardEffect
{
	[Export] public int DamageAmount = 2;

	public override void Apply(EffectContext context)
	{
		// This makes two separate TakeDamage calls instead of one doubled call. With the default
		// of 2, the boss takes 4 over two hits.
		for (int i = 0; i < 2; i++)
		{
			context.BossData.TakeDamage(DamageAmount);
		}
	}
	public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
	{
		if (type == EffectModifyType.DAMAGE)
		{
			DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
		}
	}
	public override void Destroy(EffectContext context)
	{
	}

	public override void ResetToDefault()
	{
	}
}
