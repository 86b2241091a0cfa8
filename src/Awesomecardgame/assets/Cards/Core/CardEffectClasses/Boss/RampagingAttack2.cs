/*
 * Hits a randomly chosen player once for each card placed before the source card in the sequence,
 * picking a new target on every hit.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;
using System;
using System.Linq;
namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;
[GlobalClass]
public partial class RampagingAttack2 : CardEffect
{
    [Export] public int DamageAmount = 3;

    public override void Apply(EffectContext context)
    {
        // A source at index 0 means no hits. At index 3 it means three hits, or nine damage in all
        // at the default, spread over the random targets.
        for (int i = 0; i < context.GetOwnSequenceIndex(context.SourceCard); i++)
        {
            Player player = context.Players[context.RNG.Next(0, context.Players.Count)];
            player.Damage(DamageAmount);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
    {
        if (type == EffectModifyType.DAMAGE)
        {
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
