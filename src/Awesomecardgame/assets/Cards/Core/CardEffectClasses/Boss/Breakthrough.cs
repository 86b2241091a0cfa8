/*
 * Damages a random player, then moves the source card to a random later slot in the sequence; only
 * DAMAGE modifications change the amount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;
using System.Linq;
using System.Collections.Generic;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class Breakthrough : CardEffect {
  //break through means after dealing damage, the sequence shift the position of card which containt this effect to the begginning position of after deal area (random position)
  [Export]
  private int DamageAmount = 3;

  public override void Apply(EffectContext context) {
    var targetPlayer = context.Players[context.RNG.Next(0, context.Players.Count)];

    GD.Print($"Applying Breakthrough effect: {context.SourceCard.CardName} deals {DamageAmount} damage to {targetPlayer.Name}");
    targetPlayer.Damage(DamageAmount);

    var sourceCard = context.SourceCard;

    int sourceCardSeqIndex = context.GetOwnSequenceIndex(sourceCard);

    // A card already in the last slot has no later position, so it stays where it is.
    if (sourceCardSeqIndex != context.SequenceCards.Count - 1) {
      // newIndex runs from the card's own index to the last index, so the insert lands after it:
      // with five cards and the card at index 1, it goes into slot 2 through 5.
      int newIndex = context.RNG.Next(sourceCardSeqIndex, context.SequenceCards.Count);
      var cardToMove = context.SequenceCards[sourceCardSeqIndex];
      context.SequenceCards.Insert(newIndex + 1, cardToMove);
      context.SetCardIntoSequence(newIndex + 1, cardToMove.ToDictionary(), isInGraveyard: false, isInDeck: false);
      // The insert always falls after the original slot, so the old entry is still at
      // sourceCardSeqIndex when it is removed.
      context.RemoveCardFromSequence(sourceCardSeqIndex, cardToMove, false);
    }
  }

  public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value) {
    if (type == EffectModifyType.DAMAGE) {
      DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }
  }

  public override void Destroy(EffectContext context) { }
  public override void ResetToDefault() { }
}
