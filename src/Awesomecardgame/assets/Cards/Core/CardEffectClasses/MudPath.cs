/*
 * Adds one unit each of Water and Earth to the shared element pool when applied; it has no tunable
 * values, so Modify, Destroy and ResetToDefault do nothing.
 */
using Godot;
using System.Collections.Generic;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class MudPath : CardEffect
{
    public override void Apply(EffectContext context)
    {

        var elementTypes = new List<string> { "Water", "Earth" };

        foreach (var element in elementTypes)
        {
            context.AddElementsToPool(element, 1);
        }

    }

    public override void Modify(EffectModifyOperator modifyOperator, Enums.EffectModifyType type, int value)
    {
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void ResetToDefault()
    {
    }

}
