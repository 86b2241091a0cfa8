/*
 * Card effect that damages the boss by the number of cards in the sequence plus DamageAmount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class StrengthInNumbers : CardEffect
{
	[Export] public int DamageAmount = 0;

	public override void Apply(EffectContext context)
	{
		int cardCount = context.SequenceCards.Count;
		// With 5 cards in the sequence and a DamageAmount of 2, the boss takes 7 in one hit.
		context.BossData.TakeDamage(cardCount + DamageAmount);
	}
	public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
	{
		if (type == EffectModifyType.DAMAGE)
		{
			// Only DAMAGE modifiers change the bonus, and other types are ignored.
			DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, modifyOperator, value);
		}
	}
	public override void Destroy(EffectContext context)
	{
	}

	public override void ResetToDefault()
	{
	}
}
