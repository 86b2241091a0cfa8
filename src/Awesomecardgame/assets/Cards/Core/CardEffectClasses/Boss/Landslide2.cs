/*
 * Moves one randomly chosen card from later in the sequence to a random slot before the source
 * card, then damages two randomly chosen players by DamageAmount each. The two picks are
 * independent, so the same player can be hit twice.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class Landslide2 : CardEffect
{
    [Export] private int DamageAmount = 4;

    public override void Apply(EffectContext context)
    {
        CardData sourceCard = context.SourceCard;

        Player player1  = context.Players[context.RNG.Next(0, context.Players.Count)];
        Player player2  = context.Players[context.RNG.Next(0, context.Players.Count)];
        // When the source card is last, there is no later card to move, so nothing happens and no
        // damage is dealt.
        if (context.GetOwnSequenceIndex(sourceCard) == context.SequenceCards.Count - 1)
        {
                
        } else
        {
            CardData cardMoveBack = context.SequenceCards[context.RNG.Next(context.GetOwnSequenceIndex(sourceCard) + 1, context.SequenceCards.Count)];
            context.RemoveCardFromSequence(context.GetOwnSequenceIndex(cardMoveBack), cardMoveBack, false);
            // Removing a later card leaves the source's index unchanged. Example: with five cards
            // and the source at index 2, a card from index 3 or 4 is reinserted at index 0 or 1.
            int newIndex = context.RNG.Next(0, context.GetOwnSequenceIndex(sourceCard));
            context.SequenceCards.Insert(newIndex, cardMoveBack);
            context.SetCardIntoSequence(newIndex, cardMoveBack.ToDictionary(), false, false);
            player1.Damage(DamageAmount);
            player2.Damage(DamageAmount);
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
