/*
 * Boss effect that deals DamageAmount to one randomly chosen player, unless its source card sits
 * last in the current sequence, in which case nothing happens.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class Landslide : CardEffect
{
	[Export]
	public int DamageAmount = 4;

	public override void Apply(EffectContext context)
	{
		CardData sourceCard = context.SourceCard;

		if (context.GetOwnSequenceIndex(sourceCard) == context.SequenceCards.Count - 1)
			return;

		Player playerToDamage = context.Players[context.RNG.Next(0, context.Players.Count)];
		playerToDamage.Damage(DamageAmount);
	}

	public override void Modify(
		EffectModifyOperator effectModifyOperator,
		EffectModifyType type,
		int value
	) {
		// Only DAMAGE modifiers matter here; any other modify type leaves DamageAmount unchanged.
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
