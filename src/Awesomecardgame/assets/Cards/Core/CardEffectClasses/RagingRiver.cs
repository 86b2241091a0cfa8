/*
 * Damages the boss by twice the total element count plus DamageAmount. Modify adjusts that bonus
 * for DAMAGE modifications only.
 */
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class RagingRiver : CardEffect
{
    [Export] public int DamageAmount = 0;

    public override void Apply(EffectContext context)
    {
        var totalElementCount = 0;
        foreach (var element in context.ElementPool.Keys)
        {
            totalElementCount += context.ElementPool[element];
        }

        // Example: pool counts 2 and 3 give 5 * 2 + 0 = 10 with the default bonus. An empty pool
        // deals only DamageAmount.
        context.BossData.TakeDamage((totalElementCount * 2) + DamageAmount);
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type,
        int value)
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
