/*
 * Heals the player with the lowest health by HealingAmount, both locally and through an RPC named
 * Heal, and lets HEALING modifiers change that amount.
 */
using Godot;
using System;
using System.Collections.Generic;
using Awesomecardgame.assets.Cards.Core.Enums;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class HealingPotion : CardEffect
{
	[Export]
	private int HealingAmount = 8;

	public override void Apply(EffectContext context)
	{
		// Sorting a copy leaves the context's player list in its order; the comparer puts lower
		// health first, so index 0 is the weakest player.
		List<Player> players = new List<Player>(context.Players);
		players.Sort((player, player1) => player.Health > player1.Health ? 1 : -1);
		
		// get player with lowest health
		var player = players[0];
		player.Heal(HealingAmount);
		player.Rpc("Heal",HealingAmount);
		GD.Print("[HEALTH] Healing Potion applied to player with lowest health: " + player.Name + ", new health: " + player.Health);
	}
	
	public override void Modify(EffectModifyOperator effectModifyOperator, EffectModifyType type, int value)
	{
		if (type == EffectModifyType.HEALING)
		{
			HealingAmount = EffectModifyOperatorHandler.Handle(HealingAmount, effectModifyOperator, value);
		}
	}

	public override void Destroy(EffectContext context)
	{
		
	}

	public override void ResetToDefault()
	{
		
	}
}
