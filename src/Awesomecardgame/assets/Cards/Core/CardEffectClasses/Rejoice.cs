/*
 * Heals the lowest-health player by HealingAmount twice and logs each heal. Modify adjusts that
 * amount for HEALING modifications only.
 */
using System.Collections.Generic;
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class Rejoice : CardEffect
{
    [Export] public int HealingAmount = 3;

    public override void Apply(EffectContext context)
    {
        for (var i = 0; i < 2; i++)
        {
            // The list is rebuilt and re-sorted on each pass, so the second heal goes to whoever
            // is lowest after the first. With amount 3, healths 10 and 12 become 13 and then 15,
            // while healths 5 and 20 heal the first player twice, to 11.
            var sortedPlayers = new List<Player>(context.Players);
            sortedPlayers.Sort((player, player1) => player.Health > player1.Health ? 1 : -1);
            var lowestPlayer = sortedPlayers[0];
            lowestPlayer.Heal(HealingAmount);
            lowestPlayer.Rpc("Heal", HealingAmount);
            GD.Print("[HEALTH] Rejoice applied to player with lowest health: " + lowestPlayer.Name + ", new health: " +
                     lowestPlayer.Health);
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
