/*
 * Card effect that takes one random card from before this card in the sequence and reinserts it at
 * a random place after this card. Modifying, destroying and resetting do nothing.
 */
using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class SleightOfHand : CardEffect
{
	public override void Apply(EffectContext context)
	{
		CardData ownCard = context.SourceCard;
		int indexOfOwn = context.GetOwnSequenceIndex(ownCard);
		// A card at index 0 has no cards before it, so there is nothing to move.
		if (indexOfOwn == 0) return;

		int randomIndexBeforeOwn = context.RNG.Next(0, indexOfOwn);

		CardData cardToSwapA = context.SequenceCards[randomIndexBeforeOwn];
		context.SequenceCards.RemoveAt(randomIndexBeforeOwn);

		// The removal shifted this card one place left, so its index is looked up again. For
		// example, in [A,B,Own,C,D], removing A gives [B,Own,C,D], and the new index is drawn from
		// 2 to 3.
		int randomIndexAfterOwn = context.RNG.Next(context.GetOwnSequenceIndex(ownCard) + 1, context.SequenceCards.Count);
		context.SequenceCards.Insert(randomIndexAfterOwn, cardToSwapA);
	}


	public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
	{
	}

	public override void Destroy(EffectContext context)
	{
	}

	public override void ResetToDefault()
	{
	}
}
