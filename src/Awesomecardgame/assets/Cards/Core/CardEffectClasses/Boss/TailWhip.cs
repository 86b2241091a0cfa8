/*
 * Boss card effect that picks one player at random and deals DamageAmount to them. It then takes
 * that player's cards out of the current sequence, calling Destroy on each card's first effect
 * before removing the card.
 */
using System.Collections.Generic;
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;


namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;



[GlobalClass]
public partial class TailWhip : CardEffect
{
    [Export]
    public int DamageAmount = 7;

    public override void Apply(EffectContext context)
    {
        Player randomPlayer = context.Players[context.RNG.Next(0, context.Players.Count)];
        randomPlayer.Damage(DamageAmount);
        // Matching cards are collected first, so the second loop can remove them from
        // SequenceCards without changing the collection while it is being walked.
        List<CardData> cardsToDestroy = [];
        foreach (var card in context.SequenceCards)
        {
            if (card.Player == randomPlayer)
            {
                cardsToDestroy.Add(card);
            }
        }

        foreach (var card in cardsToDestroy)
        {
            // Only the first entry in Effects gets Destroy, and it runs while the card is still in
            // SequenceCards.
            card.Effects[0].Destroy(context);
            context.SequenceCards.Remove(card);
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
