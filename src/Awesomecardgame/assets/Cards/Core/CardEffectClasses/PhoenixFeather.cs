/*
 * Heals the lowest-health player by 25 plus HealingAmount, but only when the element pool's counts
 * sum to at least four. Modify changes only that bonus, so a HEALING modification made before
 * Apply changes the heal. Destroy and ResetToDefault do nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class PhoenixFeather : CardEffect
{
    [Export] public int HealingAmount = 0;

    public override void Apply(EffectContext context)
    {
        if (context.ElementPool.Values.Sum() >= 4)
        {
            var sortedPlayers = new List<Player>(context.Players);
            // Sorts ascending by health, so index 0 holds a lowest player. The comparer never
            // returns 0, so among tied players which one comes first is not fixed.
            sortedPlayers.Sort((player, player1) => player.Health > player1.Health ? 1 : -1);
            var lowestPlayer = sortedPlayers[0];

            var heal = 25 + HealingAmount;

            lowestPlayer.Heal(heal);
            lowestPlayer.Rpc("Heal", heal);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type,
        int value)
    {
        if (type == EffectModifyType.HEALING)
        {
            HealingAmount = EffectModifyOperatorHandler.Handle(HealingAmount, effectModifyOperator, value);
        }
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void ResetToDefault()
    {
    }
}
