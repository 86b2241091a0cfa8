using Godot;
using System;
using System.Collections.Generic;
using Godot.Collections;
using Array = Godot.Collections.Array;

/*
 * Holds one card's data: text fields, integer amounts for damage, healing, shield, movement,
 * charges and strength, and flags for special cases. The boss produces it, TurnManager hands it to
 * BossCardManager, and it is turned into a dictionary before it goes to clients.
 */
[GlobalClass]
public partial class CardData : Resource
{
		[Export] public string CardName; // Name of the card
		[Export] public CardType CardType; // Type of the card (player or boss card)
		[Export] public int Cost { get; set; } // Energy cost to play the card
		[Export] public int BossStage; // Boss stage the card belongs to
		[Export] public Texture2D InnerCardImage; // Image resource of the card
		[Export(PropertyHint.MultilineText)] public string CardEffectDescription; // Description of the card's effect
		[Export] public ElementType CardElement; // Element type of the card
		[Export] public Array<CardEffect> Effects; // Effects that define the card's behavior
		[Export] public int Price { get; set; }
		[Export] public bool IsPlayed { get; set; } = false;
		[Export] public ArrowDirection Direction { get; set; }
		[Export] public Array<string> Keywords { get; set; } = new();
		
		public Player Player;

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

		public Dictionary ToDictionary()
		{
				var effectPaths = new Array<string>();
				foreach (var effect in Effects)
				{
						if (effect != null && !string.IsNullOrEmpty(effect.ResourcePath))
						{
								effectPaths.Add(effect.ResourcePath);
								
								GD.Print("Effect ResourcePath: "+effect.ResourcePath);
						}
						else
						{
								GD.PrintErr($"Effect '{effect}' is null or has no ResourcePath and cannot be serialized!");
						}
				}
				
				return new Dictionary
				{
						{"CardName", CardName},
						{"CardType", CardType.ToString()},
						{"BossStage", BossStage},
						{"InnerCardImagePath", InnerCardImage?.ResourcePath},
						{"Element", CardElement.ToString()},
						{"Description", CardEffectDescription},
						{"Cost", Cost},
						{"Price", Price},
						{"Direction", (int)Direction},
						{"EffectScriptPath", effectPaths},
						{"Keywords", Keywords}
				};
		}

public static CardData FromDictionary(Dictionary dict)
{
    var card = new CardData
    {
        CardName = (string)dict["CardName"],
        CardType = Enum.TryParse((string)dict["CardType"], out CardType type) ? type : CardType.BOSS,
        BossStage = dict.ContainsKey("BossStage") ? (int)dict["BossStage"] : 0,
        CardElement = Enum.TryParse((string)dict["Element"], out ElementType elem) ? elem : ElementType.NONE,
        CardEffectDescription = (string)dict["Description"],
        Cost = (int)dict["Cost"],
        Price = (int)dict["Price"],
        Direction = (ArrowDirection)(int)dict["Direction"],
        Keywords = dict.ContainsKey("Keywords") ? (Array<string>)dict["Keywords"] : new Array<string>(),
        Effects = new Array<CardEffect>()
    };
		    
		    if (dict.ContainsKey("EffectScriptPath"))
		    {
		        Array<string> effectPaths = (Array<string>)dict["EffectScriptPath"];
		        foreach (var path in effectPaths)
		        {
		            var effect = GD.Load(path) as CardEffect;
		            if (effect != null)
		            {
		                card.Effects.Add(effect);
		            }
		            else
		            {
		                GD.PrintErr($"Effect at path '{path}' could not be loaded.");
		            }
		        }
		    }
    if (dict.TryGetValue("InnerCardImagePath", out var imgPath) && imgPath.VariantType == Variant.Type.String)
    {
        var path = imgPath.AsString();
        card.InnerCardImage = GD.Load<Texture2D>(path);
    }

    return card;
}
}
