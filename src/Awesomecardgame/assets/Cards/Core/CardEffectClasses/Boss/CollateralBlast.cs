/*
 * Deals DamageAmount to the player with the most health; DAMAGE modifications adjust the amount.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class CollateralBlast : CardEffect {
    [Export] public int DamageAmount = 10;

    public override void Apply(EffectContext context) {
        Player player = null;
        foreach (var p in context.Players){
            // Strict greater-than keeps the first of tied players: with healths 8, 12 and 12, the
            // second player is hit.
            if (player == null || p.Health > player.Health){
                player = p;
            }
        }

        // An empty player list leaves player null, so nobody takes damage.
        if (player != null){
            player.Damage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator,
            Enums.EffectModifyType type, int value) {
        if (type == Enums.EffectModifyType.DAMAGE){
            DamageAmount = EffectModifyOperatorHandler.Handle(
                    DamageAmount, effectModifyOperator, value);
        }
    }

    public override void Destroy(EffectContext context) { }
    public override void ResetToDefault() { }
}
