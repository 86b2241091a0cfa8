/*
 * Buffs this card and every card after it in the sequence by adding 2 damage and 2 healing through
 * each card's first effect. Each effect's own Modify decides which of the two bonuses it takes.
 */
using System.Linq;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses
{
    public partial class Frenzy : CardEffect
    {

        public override void Apply(EffectContext context)
        {
            var index = context.GetOwnSequenceIndex(context.SourceCard);
            // Count runs from this card to the end, inclusive; e.g. 5 cards with this card at
            // index 1 gives count 4, covering indices 1 to 4.
            var count = context.SequenceCards.Count - index;

            GD.Print("[Frenzy] Applying Frenzy effect to cards starting from index: ", index, " with count: ", count);

            // Apply an effect to this card and all cards that follow it in the sequence
            if (index >= 0 && count > 0)
            {
                // The guard skips a negative index or an empty range, so Slice is only reached
                // with a valid start.
                var targetCards = context.SequenceCards.Slice(index, count);
                foreach (var cardData in targetCards)
                {
                    // Frenzy's own card is included, but its Modify is empty; an effect such as
                    // Fireball reacts only to DAMAGE.
                    cardData.Effects[0].Modify(EffectModifyOperator.ADD, EffectModifyType.DAMAGE, 2);
                    cardData.Effects[0].Modify(EffectModifyOperator.ADD, EffectModifyType.HEALING, 2);
                }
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
