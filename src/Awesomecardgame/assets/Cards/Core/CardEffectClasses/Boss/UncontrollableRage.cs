/*
 * Damages one randomly chosen player for DamageAmount plus a share of the boss's Rage. DAMAGE
 * modifiers adjust only the flat DamageAmount part, not the Rage bonus.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;
using System;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class UncontrollableRage : CardEffect
{
    [Export] public int DamageAmount = 0;
    public override void Apply(EffectContext context) 
    {
        var random_player_index = context.RNG.Next(0, context.Players.Count);
        var player = context.Players[random_player_index];
        // The Rage bonus is 15% rounded down: Rage 10 gives 1.5, floored to 1, so with
        // DamageAmount 0 the hit is 1.
        player.Damage(DamageAmount + Convert.ToInt32(Math.Floor(context.BossData.Rage * 0.15)));
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value) 
    {
        if(type != EffectModifyType.DAMAGE) {
                return;
            }

            DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }

    public override void Destroy(EffectContext context) {}

    public override void ResetToDefault() {}
}
