/*
 * Applying this effect does nothing. Its healing happens when the effect is destroyed: every
 * player in the context heals by HealingAmount, which is five by default unless a HEALING
 * modification has changed it.
 */
using Awesomecardgame.assets.Cards.Core;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class SelfSacrifice : CardEffect
{
    [Export] public int HealingAmount = 5;

    public override void Apply(EffectContext context)
    {
    }

    public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
    {
        if (type == EffectModifyType.HEALING)
        {
            HealingAmount = EffectModifyOperatorHandler.Handle(HealingAmount, modifyOperator, value);
            GD.Print("[HEALTH] Self Sacrifice modified healing amount to: " + HealingAmount);
        }
    }

    public override void Destroy(EffectContext context)
    {
        // Each player is healed here, and the same amount is sent through Godot's Rpc under the
        // method name Heal. The player's resulting health is then logged.
        foreach (var player in context.Players)
        {
            player.Heal(HealingAmount);
            player.Rpc("Heal", HealingAmount);
            GD.Print("[HEALTH] Self Sacrifice applied to player: " + player.Name + ", new health: " + player.Health);
        }
    }

    public override void ResetToDefault()
    {
    }
}
