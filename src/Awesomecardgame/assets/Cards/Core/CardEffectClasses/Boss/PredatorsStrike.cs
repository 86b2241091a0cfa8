/*
 * Deals DamageAmount to the player with the lowest Health, and lets DAMAGE modifiers change that
 * amount.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;
namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;
[GlobalClass]
public partial class PredatorsStrike : CardEffect
{
    [Export] public int DamageAmount = 9;
    public override void Apply(EffectContext context)
    {
        Player? player = null;
        foreach (var p in context.Players)
        {
            // The strict less-than keeps the earliest player on a tie. With no players, nobody is
            // damaged.
            if (player is null || p.Health < player.Health)
            {
                player = p;
            }
        }
        if (player is not null)
        {
            player.Damage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
    {
        // All other modify types are ignored.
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
