/*
 * Adds one Air and one Fire element to the context's element pool on each apply; the effect keeps
 * no state, so Modify, Destroy and ResetToDefault do nothing.
 */
using System.Linq;
using System.Collections.Generic;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses
{
    public partial class FireTornado : CardEffect
    {
        public override void Apply(EffectContext context)
        {
            GD.Print("[FireTornado] Applying Fire Tornado effect");

            List<string> elementsToAdd = new List<string> { "Air", "Fire" };
            GD.Print("[FireTornado] Elements to add: ", string.Join(", ", elementsToAdd));

            foreach (var element in elementsToAdd)
            {
                // Each name is added with a count of 1, so one apply makes two pool additions, one
                // per listed element.
                context.AddElementsToPool(element, 1);
            }

        }

        public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
        {
        }

        public override void Destroy(EffectContext context)
        {
        }

        public override void ResetToDefault()
        {
        }
    }
}
