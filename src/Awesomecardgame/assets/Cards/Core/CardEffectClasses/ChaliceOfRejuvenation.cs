/*
 * Converts every collected element into boss damage, adding HealingAmount on top of it.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class ChaliceOfRejuvenation : CardEffect
{
    /// <summary>
    /// HEALING modifiers change this value, and Apply adds it directly to the damage.
    /// </summary>
    [Export] public int HealingAmount = 0;

    public override void Apply(EffectContext context)
    {
        GD.Print("Applying Chalice of Rejuvenation effect");

        // For example, a pool of {A: 3, B: 2} gives 5, so the damage is 5 * 2 + HealingAmount.
        int sumAllElement = 0;
        foreach (var element in context.ElementPool.Keys)
        {
            GD.Print("Element: ", element, " Count: ", context.ElementPool[element]);
            sumAllElement += context.ElementPool[element];
        }

        GD.Print("Total Element Count: ", sumAllElement);

        // The pool is emptied only after the loop, so the sum includes every count, and the
        // elements are used up by this card.
        context.ElementPool.Clear();

        context.BossData.TakeDamage((sumAllElement * 2) + HealingAmount);
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
    {
        if (type == EffectModifyType.HEALING)
        {
            HealingAmount = EffectModifyOperatorHandler.Handle(HealingAmount, effectModifyOperator, value);
        }
    }

    public override void Destroy(EffectContext context)
    {

    }

    public override void ResetToDefault()
    {
        
    }
}
