/*
 * Deals boss damage scaled by how many Water cards sit directly beside the source card in the
 * played sequence, checking only the card before and the card after. Modify lets a DAMAGE modifier
 * rescale the per-card amount.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class LivingWaters : CardEffect
{
    [Export]
    public int DamagePerCard = 4;
    public override void Apply(EffectContext context)
    {
        int count = 0;
        var sourceCard = context.SourceCard;

        // Skipped for the first card, so the index minus one never drops below zero.
        if (context.GetOwnSequenceIndex(sourceCard)> 0)
        {
            if (context.SequenceCards[context.GetOwnSequenceIndex(sourceCard)-1].CardElement == ElementType.WATER)
            {
                count++;
            }
        }

        if (context.GetOwnSequenceIndex(sourceCard) < context.SequenceCards.Count-1)
        {
            if (context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) + 1].CardElement == ElementType.WATER)
            {
                count++;
            }
        }
        // Count is 0 to 2; with both neighbours Water and the default of 4, this deals 8.
        context.BossData.TakeDamage(count * DamagePerCard);
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Enums.EffectModifyType type, int value)
    {
        if (type == Enums.EffectModifyType.DAMAGE)
        {
            DamagePerCard = EffectModifyOperatorHandler.Handle(DamagePerCard, effectModifyOperator, value);
        }
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void ResetToDefault()
    {
    }

}
