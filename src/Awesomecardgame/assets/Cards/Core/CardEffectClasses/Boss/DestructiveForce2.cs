/*
 * Removes up to two cards right after the source card in the sequence, calling each one's first
 * effect's Destroy before removing it, and deals no damage. Modify, Destroy and ResetToDefault do
 * nothing.
 */
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;
using System.Collections.Generic;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss
{

    [GlobalClass]
    public partial class DestructiveForce2 : CardEffect
    {

        public override void Apply(EffectContext context)
        {
            CardData sourceCard = context.SourceCard;
            // Targets are collected before any removal, using positions from before the sequence
            // changes: with four cards, a source at index 0 yields indices 1 and 2, while a source
            // at index 2 yields only index 3.
            List<CardData> cardsToDelete = new List<CardData>();
            if (context.GetOwnSequenceIndex(sourceCard) < context.SequenceCards.Count - 1)
            {
                cardsToDelete.Add(context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) + 1]);
                if (context.GetOwnSequenceIndex(sourceCard) < context.SequenceCards.Count - 2)
                {
                    cardsToDelete.Add(context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) + 2]);
                }
            }

            foreach(CardData c in cardsToDelete) {
                c.Effects[0].Destroy(context);
                // Each card's index is looked up again rather than reused, since the first removal
                // can shift where the second card sits.
                context.RemoveCardFromSequence(context.GetOwnSequenceIndex(c), c, true);
            }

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
}
