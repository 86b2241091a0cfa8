/*
 * Boss card effect that deals DamageAmount, starting at 5, to every player in the effect context
 * when applied; Modify can change that amount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;



[GlobalClass]
public partial class SwingingCleave2 : CardEffect
{
    [Export]
    public int DamageAmount = 5;

    public override void Apply(EffectContext context)
    {
        foreach (Player player in context.Players)
        {
            player.Damage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
    {
        // Only DAMAGE modifications change DamageAmount; other modify types leave it as it is, and
        // the changed value stays on this instance.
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
