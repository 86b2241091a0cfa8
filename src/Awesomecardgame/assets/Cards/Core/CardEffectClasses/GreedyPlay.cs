/*
 * Damages the boss by a fixed amount plus one for every element whose pool value is above two, and
 * lets DAMAGE modifiers from other effects change that fixed amount.
 */
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class GreedyPlay : CardEffect
{
	[Export]
	public int DamageAmount = 3;

	public override void Apply(EffectContext context)
	{
		var count = 0;
		// Example: pool values 3, 1 and 5 give a count of 2, so with DamageAmount at 3 the boss
		// takes 5 damage.
		foreach (var p in context.ElementPool.Keys)
		{
			if (context.ElementPool[p] > 2)
			{
				count++;
			}
		}
		GD.Print("Element over two count: ", count);
		context.BossData.TakeDamage(count + DamageAmount);
	}
	
	public override void Modify(EffectModifyOperator modifyOperator, Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType type, int value)
	{
		if (type == Awesomecardgame.assets.Cards.Core.Enums.EffectModifyType.DAMAGE)
		{
			DamageAmount = EffectModifyOperatorHandler.Handle(DamageAmount, modifyOperator, value);
		}
	}
	
	public override void Destroy(EffectContext context) {}

	public override void ResetToDefault()
	{
		
	}
}
