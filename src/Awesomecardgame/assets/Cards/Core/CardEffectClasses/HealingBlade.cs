/*
 * Doubles both the damage and the healing of the first effect on one randomly picked card that
 * comes later in the sequence than this card, and does nothing when this card is last.
 */
using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class HealingBlade : CardEffect
{

	public override void Apply(EffectContext context)
	{
		var ownCard = context.SourceCard;
		if (context.GetOwnSequenceIndex(ownCard) < context.SequenceCards.Count - 1)
		{
			// The outer check keeps own index plus one below the sequence count, so the range
			// always holds at least one later card.
			int nextCardIndex = context.RNG.Next(context.GetOwnSequenceIndex(ownCard) + 1, context.SequenceCards.Count);
			var card = context.SequenceCards[nextCardIndex];
			// Only the target's first effect is changed; of the effects shown, GreedyPlay reacts
			// only to DAMAGE and HealingPotion only to HEALING.
			card.Effects[0].Modify(EffectModifyOperator.MULTIPLY, EffectModifyType.DAMAGE, 2);
			card.Effects[0].Modify(EffectModifyOperator.MULTIPLY, EffectModifyType.HEALING, 2);
		}
	}

	public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
	{
		
	}
	
	public override void Destroy(EffectContext context) {}

	public override void ResetToDefault()
	{
		
	}
}
