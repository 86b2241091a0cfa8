/*
 * Heals every player in the context who is not dead by HealAmount, both locally and through a
 * "Heal" RPC. Modify changes HealAmount only for healing-type changes.
 */
using Godot;
using System.Collections.Generic;
using Awesomecardgame.assets.Cards.Core.Enums;

[GlobalClass]
public partial class HealingHand:CardEffect
{
		[Export]
		public int HealAmount=3;
		private List<Player> players;
		public override void Apply(EffectContext context)
		{
				players = context.Players;
				
				foreach (Player player in players)
				{
						// Dead players get neither the local heal nor the RPC.
						if(player.CurrentPlayerState==PlayerState.State.Dead)
								continue;
						player.Heal(HealAmount);
						player.Rpc("Heal", HealAmount);
				}
		}

		public override void Destroy(EffectContext context)
		{
		}

		public override void Modify(EffectModifyOperator modifyOperator, EffectModifyType type, int value)
		{
				// Other modify types are ignored, so a damage buff leaves healing unchanged.
				if (type == EffectModifyType.HEALING)
				{
						HealAmount = EffectModifyOperatorHandler.Handle(HealAmount, modifyOperator, value);
				}
		}

		public override void ResetToDefault()
		{
		}
}
