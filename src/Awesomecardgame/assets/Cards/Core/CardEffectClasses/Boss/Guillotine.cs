/*
 * Boss effect that finds the player with the lowest health and, only if that health is below 11,
 * deals them 99 damage; it has no tunable value, so Modify ignores every request.
 */
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class Guillotine : CardEffect
{
	public override void Apply(EffectContext context)
	{
		Player lowestHealthPlayer = null;
		foreach (Player player in context.Players) {
			// Strict less-than keeps the earliest player when several share the lowest health.
			if ((lowestHealthPlayer == null) || (player.Health < lowestHealthPlayer.Health)) {
				GD.Print("Found a player with lower health: ", player.Health);
				lowestHealthPlayer = player;
			}
		}

		if ((lowestHealthPlayer != null) && (lowestHealthPlayer.Health < 11))
			lowestHealthPlayer.Damage(99);
	}

	public override void Modify(
		EffectModifyOperator effectModifyOperator,
		EffectModifyType type,
		int value
	) { }

	public override void Destroy(EffectContext context) { }

	public override void ResetToDefault() { }
}
