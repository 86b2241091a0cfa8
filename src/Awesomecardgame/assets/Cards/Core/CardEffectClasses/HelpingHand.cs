/*
 * Adds 4 damage to the first effect of the card directly after this one in the sequence, and does
 * nothing when this card is the last one.
 */
using Godot;
using System;
using System.Linq;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class HelpingHand : CardEffect
{
	public override void Apply(EffectContext context)
	{
		var ownCard = context.SourceCard;
		if (context.GetOwnSequenceIndex(ownCard) < context.SequenceCards.Count - 1)
		{
			if (context.GetOwnSequenceIndex(ownCard) + 1 >= context.SequenceCards.Count)
			{
				return;
			}
			// With this card at index 2 in a five-card sequence, the card at index 3 gets the
			// bonus.
			var card = context.SequenceCards[context.GetOwnSequenceIndex(ownCard) + 1];
			card.Effects[0].Modify(EffectModifyOperator.ADD, EffectModifyType.DAMAGE, 4);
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
