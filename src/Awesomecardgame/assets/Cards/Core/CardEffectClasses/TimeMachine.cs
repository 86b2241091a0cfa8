/*
 * Card effect that moves a random card from the discard pile into the sequence directly after this
 * card. It updates the list, and passes the card to SetCardIntoSequence at the same index. If the
 * discard pile is empty, it does nothing.
 */
using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class TimeMachine : CardEffect
{
	public override void Apply(EffectContext context)
	{
		CardData ownCard = context.SourceCard;
		
		if (context.DiscardPile.Count > 0)
		{
			GD.Print("Discard pile has cards, applying Time Machine effect.");
			GD.Print("Discard pile count: " + context.DiscardPile.Count);

			// Next(count) returns a value from 0 to count-1, and the guard above makes sure the
			// count is at least 1.
			int index = context.RNG.Next(context.DiscardPile.Count);
			int ownIndex = context.GetOwnSequenceIndex(ownCard);
			int insertIndex = ownIndex + 1;

			CardData card = context.DiscardPile[index];

			// The card is removed from the discard pile before it is inserted, so it ends up in
			// only one of the two lists.
			context.DiscardPile.RemoveAt(index);
			context.SequenceCards.Insert(insertIndex, card);
			context.SetCardIntoSequence(insertIndex, card.ToDictionary(), true, false);
			GD.Print("Card " + card.CardName + " added to sequence at index " + insertIndex);
		}
	}
	public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
	{
	}

	public override void Destroy(EffectContext context)
	{
	}
	
	public override void ResetToDefault()
	{
	}
}
