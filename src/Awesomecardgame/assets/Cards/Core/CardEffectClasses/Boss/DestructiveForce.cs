/*
 * Removes the card right after this effect's source card in the sequence, calling that card's
 * first effect's Destroy before removing it, and then damages one randomly chosen player. If the
 * source card is last, nothing is removed and no damage is dealt. The damage is 4 by default and
 * Modify can change it.
 */
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss
{

    [GlobalClass]
    public partial class DestructiveForce : CardEffect
    {

        [Export] public int DamageAmount = 4;

        public override void Apply(EffectContext context)
        {
            // The player is drawn before the position check, so the random generator advances even
            // when the source card is last and no damage follows.
            Player targetedPlayer = context.Players[context.RNG.Next(0, context.Players.Count)];
            CardData sourceCard = context.SourceCard;

            // Example: with three cards and the source at index 1, the card at index 2 is removed
            // and 4 damage dealt; with the source at index 2, nothing happens.
            if (context.GetOwnSequenceIndex(sourceCard) == context.SequenceCards.Count - 1)
            { // case 1 : last card
              // does nothing
            }
            else if (context.GetOwnSequenceIndex(sourceCard) + 1 < context.SequenceCards.Count)
            { // case 2 : else
              // destroys the card after and inflict damages
              // to the targetedPlayer
                CardData cardAfter = context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) + 1];
                // Only Effects[0] of the following card gets its Destroy call, and it runs while
                // that card is still in the sequence.
                cardAfter.Effects[0].Destroy(context);
                context.RemoveCardFromSequence(context.GetOwnSequenceIndex(sourceCard) + 1, cardAfter, true);

                targetedPlayer.Damage(DamageAmount);

            }

        }

        public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
        {
            if (type == EffectModifyType.DAMAGE)
            {
                DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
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
