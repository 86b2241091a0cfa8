/*
 * Boss card effect that deals DamageAmount to players chosen at random, drawing their positions
 * from a list of indices built from context.Players.
 */
using System.Collections.Generic;
using System.Linq;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;



[GlobalClass]
public partial class TwinStrike : CardEffect
{
    [Export]
    public int DamageAmount = 7;

    public override void Apply(EffectContext context)
    {
        // indices holds 0 to Count-1; with three players it starts as [0, 1, 2].
        List<int> indices = [.. Enumerable.Range(0, context.Players.Count).ToArray()];
        // The bound of 1 makes this loop run once, so each Apply damages one player.
        for (int i = 0; i < 1; i++)
        {
            int randomIndex = context.RNG.Next(0, indices.Count);
            Player player = context.Players[indices[randomIndex]];
            // List.Remove deletes the first element equal to randomIndex, so it matches by value,
            // not by position.
            indices.Remove(randomIndex);
            player.Damage(DamageAmount);
        }
        
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
    {
        // Other modify types leave DamageAmount unchanged.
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
