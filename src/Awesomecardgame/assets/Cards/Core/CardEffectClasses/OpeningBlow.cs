/*
 * Damages the boss only when the source card is first in the played sequence; a DAMAGE modifier
 * can rescale the amount through the shared operator handler.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class OpeningBlow : CardEffect
{
    [Export]
    public int DamageAmount = 8;
    public override void Apply(EffectContext context)
    {
        if (context.GetOwnSequenceIndex(context.SourceCard)== 0)
        {
            context.BossData.TakeDamage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Enums.EffectModifyType type, int value)
    {
        if (type == Enums.EffectModifyType.DAMAGE)
        {
            // Other modify types leave DamageAmount unchanged.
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
