namespace Awesomecardgame.assets.Cards.Core.Enums;

// Which amount of an effect Modify changes.
public enum EffectModifyType
{
	DAMAGE,
	HEALING
}
