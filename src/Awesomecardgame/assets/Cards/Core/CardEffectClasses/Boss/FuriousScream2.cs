/*
 * Boss effect that hits one randomly picked player for three times the total count held across the
 * element pool, plus a flat amount that DAMAGE modifiers rewrite through
 * EffectModifyOperatorHandler.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class FuriousScream2 : CardEffect
{
	[Export]
	public int DamageAmount = 0;

	public override void Apply(EffectContext context)
	{
		Player playerToDamage = context.Players[context.RNG.Next(0, context.Players.Count)];
		// Adds up the count under every element key: for example {fire: 2, water: 1} gives 3, so
		// with DamageAmount 0 the hit is 9.
		int totalElementsInPool = 0;
		foreach (string element in context.ElementPool.Keys)
			totalElementsInPool += context.ElementPool[element];

		playerToDamage.Damage(totalElementsInPool * 3 + DamageAmount);
	}

	public override void Modify(
		EffectModifyOperator effectModifyOperator,
		EffectModifyType type,
		int value
	) {
		if (type == EffectModifyType.DAMAGE) {
			DamageAmount = EffectModifyOperatorHandler.Handle(
				DamageAmount,
				effectModifyOperator,
				value
			);
		}
	}

	public override void Destroy(EffectContext context) { }

	public override void ResetToDefault() { }
}
