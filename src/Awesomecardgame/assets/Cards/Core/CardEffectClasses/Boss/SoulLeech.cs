/*
 * Boss card effect whose Apply, Modify, Destroy and ResetToDefault overrides all have empty
 * bodies, so playing, modifying, destroying or resetting it changes no game state.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;



[GlobalClass]
public partial class SoulLeech : CardEffect
{
    public override void Apply(EffectContext context)
    {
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
