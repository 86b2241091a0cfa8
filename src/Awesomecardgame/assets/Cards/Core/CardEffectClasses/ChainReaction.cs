/*
 * Deals a fixed amount of boss damage when the card is destroyed rather than when it is applied,
 * and lets damage modifiers change that amount.
 */
using Godot;
using Awesomecardgame.assets.Cards.Core.Enums;
using Awesomecardgame.assets.Cards.Core;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class ChainReaction : CardEffect
{

	/// <summary>
	/// Starts at 12 and is read only by Destroy.
	/// </summary>
	[Export] public int DamageAmount = 12;

	public override void Apply(EffectContext context)
	{


	}

	public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
	{
		if (type == EffectModifyType.DAMAGE)
		{
			// Modifiers of any other type are ignored.
			DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, modifyOperator, value);
		}
	}

	public override void Destroy(EffectContext context)
	{
		context.BossData.TakeDamage(DamageAmount);
	}

	public override void ResetToDefault()
	{

	}
}
