/*
 * Hits every player for the source card's value from GetOwnSequenceIndex plus DamageAmount, and
 * only DAMAGE modifiers change that flat part.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class VengefulBlow : CardEffect
{
    [Export] public int DamageAmount = 0;
    public override void Apply(EffectContext context) 
    {
        foreach(var player in context.Players) {
            // The index is fetched again on each pass but always for the same SourceCard; with
            // index 2 and DamageAmount 1, each player takes 3.
            player.Damage(context.GetOwnSequenceIndex(context.SourceCard) + DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType type, int value) 
    {
        if(type != Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType.DAMAGE) {
                return;
            }

            DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }

    public override void Destroy(EffectContext context) {}

    public override void ResetToDefault() {}
}
