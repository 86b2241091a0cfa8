/*
 * Deals 18 damage by default to one player picked at random from the effect context. Modify can
 * change that amount.
 */
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss
{

    [GlobalClass]
    public partial class CrushingWeight : CardEffect
    {

        [Export] public int DamageAmount = 18;

        public override void Apply(EffectContext context)
        {
            Player targetedPlayer = context.Players[context.RNG.Next(0, context.Players.Count)];

            targetedPlayer.Damage(DamageAmount);
        }

        public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
        {
            if (type == EffectModifyType.DAMAGE)
            {
                // Only DAMAGE modifications apply. Handle gets the current amount, the operator
                // and the value, and its result replaces DamageAmount, which ResetToDefault leaves
                // as it is.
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
}
