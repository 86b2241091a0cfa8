/*
 * Moves the last card of the draw pile into the sequence just after this card, updating both the
 * SequenceCards list and the context through SetCardIntoSequence. An empty draw pile makes it do
 * nothing.
 */
using System.Linq;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses
{
    public partial class FutureSight : CardEffect
    {
        public override void Apply(EffectContext context)
        {
            CardData ownCardData = context.SourceCard;
            if (context.DrawPile.Count == 0)
            {
                return;
            }
            var lastCardInDrawPile = context.DrawPile.Last();
            // The card is taken from the end of the draw pile, so that pile shrinks by one.
            context.DrawPile.RemoveAt(context.DrawPile.Count - 1);
            // Example: with this card at index 2 the drawn card goes to index 3, and cards already
            // from index 3 onward shift back by one.
            var index = context.GetOwnSequenceIndex(ownCardData) + 1;
            context.SequenceCards.Insert(index, lastCardInDrawPile);
            context.SetCardIntoSequence(index, lastCardInDrawPile.ToDictionary(), false, true);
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
