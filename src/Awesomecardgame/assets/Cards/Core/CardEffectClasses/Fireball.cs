/*
 * Consumes the card directly after this one in the sequence: it removes that card, calls Destroy
 * on its first effect, then deals DamageAmount to the boss. If there is no following card, the
 * method returns early, so no damage is dealt either.
 */
using System.Linq;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses
{
    public partial class Fireball : CardEffect
    {
        [Export]
        public int DamageAmount = 10;
        public override void Apply(EffectContext context)
        {
            CardData ownCardData = context.SourceCard;
            if (context.GetOwnSequenceIndex(ownCardData) >= context.SequenceCards.Count)
            {
                return;
            }
            // Example: with 3 sequence cards and this card at index 2, 2 + 1 >= 3, so there is no
            // next card and the effect does nothing.
            if (context.GetOwnSequenceIndex(ownCardData) + 1 >= context.SequenceCards.Count)
            {
                return;
            }
            var nextCard = context.SequenceCards[context.GetOwnSequenceIndex(ownCardData) + 1];
            if (nextCard == null)
            {
                return;
            }
            // The card is taken out of the sequence before its effect's Destroy runs, and the own
            // index is looked up again on each use rather than stored.
            context.SequenceCards.RemoveAt(context.GetOwnSequenceIndex(ownCardData) + 1);
            // Only the first effect of the removed card is destroyed.
            nextCard.Effects[0].Destroy(context);
            context.BossData.TakeDamage(DamageAmount);
        }

        /// <summary>
        /// Only DAMAGE modifications change this effect; Frenzy's HEALING bonus is ignored here.
        /// </summary>
        public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
        {
            if (type == EffectModifyType.DAMAGE)
            {
                DamageAmount = EffectModifyOperatorHandler.Handle(this.DamageAmount, modifyOperator, value);
            }
        }

        public override void Destroy(EffectContext context)
        {
        }

        public override void ResetToDefault()
        {
        }
    }
}
