/*
 * Card effect that deals a fixed amount of damage to the boss, and whose damage can be changed by
 * modifiers.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

[GlobalClass]
public partial class RockThrow: CardEffect
{

    [Export] public int DamageAmount = 5;
    public override void Apply(EffectContext context)
    {
        context.BossData.TakeDamage(DamageAmount);
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
    {
        if(type == EffectModifyType.DAMAGE){

            // Only DAMAGE modifiers change it; MULTIPLY with value 2 turns a damage of 5 into 10.
            DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, modifyOperator , value);
        }
    }

    public override void ResetToDefault()
    {
    }
}
