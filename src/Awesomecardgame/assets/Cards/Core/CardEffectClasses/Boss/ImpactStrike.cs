/*
 * Boss effect that damages the players owning the cards directly before and after its source card
 * in the current sequence; DAMAGE modifiers change the amount dealt to each of them.
 */
using System.Collections.Generic;
using Awesomecardgame.assets.Cards.Core.Enums;
using Godot;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses.Boss;

[GlobalClass]
public partial class ImpactStrike : CardEffect
{
	[Export]
	public int DamageAmount = 6;

	public override void Apply(EffectContext context)
	{
		// If both neighbouring cards belong to the same player, that player is added twice and so
		// is damaged twice.
		List<Player> playersToDamage = new();

		CardData sourceCard = context.SourceCard;

		// The first card has no left neighbour and the last has none on the right, so a card at
		// either end hits one player, while the middle card of three hits both others.
		if (context.GetOwnSequenceIndex(sourceCard) > 0)
			playersToDamage.Add(context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) - 1].Player);

		if (context.GetOwnSequenceIndex(sourceCard) < context.SequenceCards.Count - 1)
			playersToDamage.Add(context.SequenceCards[context.GetOwnSequenceIndex(sourceCard) + 1].Player);

		foreach (Player player in playersToDamage)
			player.Damage(DamageAmount);
	}

	public override void Modify(
		EffectModifyOperator effectModifyOperator,
		EffectModifyType type,
		int value
	) {
		if (
			type == EffectModifyType.DAMAGE
		) {
			DamageAmount = EffectModifyOperatorHandler.Handle(
				DamageAmount,
				effectModifyOperator,
				value
			);
		}
	}

	public override void Destroy(EffectContext context) { }

	public override void ResetToDefault() { }
}
