/*
 * Finds the element with the largest amount in the pool and boosts it: its entry is set to double
 * the old value, then twice the old value is also passed to AddElementsToPool.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class MultiplicationMiracle : CardEffect
{
    public override void Apply(EffectContext context)
    {
        var maxElementValue = 0;
        var maxElementType = "";

        foreach (var key in context.ElementPool.Keys)
        {
            var value = context.ElementPool[key];
            // The strict comparison keeps the first key on ties, and because the maximum starts at
            // zero only positive amounts can be chosen.
            if (value > maxElementValue)
            {
               maxElementValue = value;
               maxElementType = key;
            }
        }

        context.ElementPool[maxElementType] = maxElementValue * 2;
        context.AddElementsToPool(maxElementType,maxElementValue*2);
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Enums.EffectModifyType type, int value)
    {
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void ResetToDefault()
    {
    }
}
