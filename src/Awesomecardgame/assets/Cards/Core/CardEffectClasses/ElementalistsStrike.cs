/*
 * Sums every count in the context's element pool, empties the pool, then damages the boss by three
 * per element plus DamageAmount, so the elements are spent by this strike; Modify can raise or
 * lower that flat bonus.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses
{
    public partial class ElementalistsStrike : CardEffect
    {
        // amount the Skill deals
        [Export]
        public int DamageAmount = 0;
        public override void Apply(EffectContext context)
        {
            int totalElementCount = 0;
            foreach (var element in context.ElementPool.Keys)
            {
                totalElementCount += context.ElementPool[element];
            }
            Godot.GD.Print("Total Element Count: ", totalElementCount);
            context.ElementPool.Clear();
            // Example: a pool holding 2 of one element and 3 of another gives 5, so with
            // DamageAmount 0 the boss takes 5 * 3 + 0 = 15.
            context.BossData.TakeDamage(totalElementCount * 3 + DamageAmount);

        }

        public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
        {
            if (type == EffectModifyType.DAMAGE)
            {
                // Only DAMAGE modifications change this effect; any other type is ignored.
                DamageAmount = EffectModifyOperatorHandler.Handle(this.DamageAmount, effectModifyOperator, value);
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
