/*
 * Picks one player uniformly at random from the context and deals DamageAmount to them, logging
 * their health before and after; Modify can change the amount.
 */
using Godot;
using System;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class AfterYou : CardEffect {
  [Export]
  private int DamageAmount = 10;

  public override void Apply(EffectContext context) {
    GD.Print("Applying After You effect");
    // Random.Next excludes its upper bound, so every player index can be chosen; the list must
    // hold at least one player.
    var targetPlayer = context.Players[context.RNG.Next(0, context.Players.Count)];
    GD.Print("[AFTER YOU] Random player selected: " + targetPlayer.Name + ", current health: " + targetPlayer.Health);
    targetPlayer.Damage(DamageAmount);
    GD.Print("[AFTER YOU] Damage applied: " + DamageAmount + ", new health: " + targetPlayer.Health);
  }

  public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value) {
    if (type == EffectModifyType.DAMAGE) {
      DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, effectModifyOperator, value);
    }
  }

  /// <summary>
  /// Both hooks do nothing, so a DamageAmount changed by Modify stays changed.
  /// </summary>
  public override void Destroy(EffectContext context) { }
  public override void ResetToDefault() { }

}
