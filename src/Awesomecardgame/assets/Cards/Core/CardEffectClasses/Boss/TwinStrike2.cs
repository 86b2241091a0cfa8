/*
 * Deals DamageAmount twice, each time to a player reached through a random draw from a list of
 * player indexes. Modify lets only DAMAGE-type modifiers change that amount, and Destroy and
 * ResetToDefault do nothing.
 */
using Godot;
using System;
using System.Linq;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class TwinStrike2 : CardEffect 
{
    [Export] public int DamageAmount = 6;
    public override void Apply(EffectContext context) 
    {
        // Holds 0 through Players.Count - 1; each pass draws a position in this list and damages
        // the player whose index is stored there.
        var indexes = new System.Collections.Generic.List<int>(Enumerable.Range(0, context.Players.Count).ToArray());

        for(int i = 0; i < 2; i++) {
            var rng_index = context.RNG.Next(0, indexes.Count);
            var player = context.Players[indexes[rng_index]];
            indexes.Remove(rng_index);

            player.Damage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType type, int value)
    {
        // Modifiers of any other type leave this effect unchanged.
        if(type != Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType.DAMAGE) {
            return;
        }
        DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }

    public override void Destroy(EffectContext context) {}

    public override void ResetToDefault() {}
}
