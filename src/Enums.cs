/*
 * The game's shared enums: a card's element, whether a player or the boss plays it, the arrow
 * printed on it, and how one effect changes another effect's amount.
 */
public enum ElementType
{
	NONE,
	AIR,
	FIRE,
	EARTH,
	WATER
}

public enum CardType
{
	PLAYER,
	BOSS
}

public enum ArrowDirection
{
	None,
	Left,
	Right,
	Both
}

public enum EffectModifyOperator
{
	ADD,
	SUBSTRACT,
	MULTIPLY,
	DIVIDE
}
