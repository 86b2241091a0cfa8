/*
 * Damages the boss by two for each card before the source card in the sequence, counting at most
 * four, plus DamageAmount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class WeightOfThePast : CardEffect {

  [Export]
  public int DamageAmount;

  public override void Apply(EffectContext context) {
    int sequenceIndex = context.GetOwnSequenceIndex(context.SourceCard);
    // At index 6 the count caps at 4, giving 8 + DamageAmount; at index 2 it gives 4 +
    // DamageAmount.
    int cardsBefore = (sequenceIndex >= 4) ? 4 : sequenceIndex;
    context.BossData.TakeDamage(cardsBefore * 2 + DamageAmount);
  }

  public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value) {
    if (type == EffectModifyType.DAMAGE){
      DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }
  }

  public override void Destroy(EffectContext context) {

  }

  public override void ResetToDefault() {

  }
}
