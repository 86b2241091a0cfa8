/*
 * Damages the boss only when the source card is flanked on both sides by cards that are not
 * bosses.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;
using Awesomecardgame.assets.Cards.Core;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

//  If this card has a neighbour on both sides and neither is a boss, deal damage to the boss

public partial class CowardSlash : CardEffect
{


    /// <summary>
    /// This field has no Export attribute, unlike the other effects, so it is not set from the
    /// editor.
    /// </summary>
    public int DamageAmount = 8;

    public override void Apply(EffectContext context)
    {
        var centralCard = context.SourceCard;
        // Either neighbour can be null when the card sits at an edge, which is why the printout
        // below uses null-conditional access.
        var left = context.GetLeftCard(centralCard);
        var right = context.GetRightCard(centralCard);

        GD.Print("Left Card: ", left?.CardName, " Right Card: ", right?.CardName);

        // A missing neighbour on either side fails this check, so an edge card deals nothing. A
        // boss on either side also fails it, so the card does nothing.
        if (left != null && right != null && left.CardType != CardType.BOSS && right.CardType != CardType.BOSS)
        {
            GD.Print("Applying Coward Slash damage to boss");
            context.BossData.TakeDamage(DamageAmount);
            return;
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
