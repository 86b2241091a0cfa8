/*
 * Holds one card's data: text fields, integer amounts for damage, healing, shield, movement,
 * charges and strength, and flags for special cases. The boss produces it, TurnManager hands it to
 * BossCardManager, and it is turned into a dictionary before it goes to clients.
 */
using Godot;

public partial class CardData : Node
{
    public string Title;
    public string Description;
    public string Element;
    
    public int DamageValue; // combat system
    public int HealingAmount; // healing system
    public int ShieldAmount; // shield system
    public int MovementAmount; // movement system
    public int ChargesValue; // poison charges or any other charges used to attack boss or to buff charges of next card
    public int StrengthValue;
    public bool CanChangeElement; // disable changing elements of next card with this boolean 
    // special cases which are hardcoded
    public bool IsOppoAttack; // only useful for type swords
    public bool IsDamageOnTurn; // can only work with the type "damage"
    public bool IsInjured; // flag for restrictive actions 
    public bool IsNoBossInteraction; // if its true, no boss interactions are possible.
    public bool NextCardbuff;
    public int NextCardbuffvalue;
    public bool IsRangeAttack; // if its true the next attack can hit every enemy boss
    }
