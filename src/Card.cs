/*
 * Defines a card resource whose fields are editable in the Godot editor, plus conversion to and
 * from a Godot Dictionary so a card can be passed as plain key-value data. ToDictionary writes
 * each field under a fixed key, and FromDictionary reads the same keys back into a new Card. Text
 * helpers format the fields for display, and PlayCard is a virtual hook that only logs here.
 */
using Godot;
using System;
using System.Collections.Generic;
using Godot.Collections;

public partial class Card : Resource
{
    [Export] public ElementType CardElement { get; set; }
    [Export] public string CardName { get; set; }
    [Export(PropertyHint.MultilineText)] public string CardEffectDescription { get; set; }
    [Export] public int Cost { get; set; }
    [Export] public int Price { get; set; }
    [Export] public ArrowDirection Direction { get; set; }

    [Export] public Array<CardEffect> Effects = new Array<CardEffect>();
    [Export] public Array<string> Keywords { get; set; } = new Array<string>();
    [Export] public bool IsPlayed { get; set; } = false;
    [Export] public Texture2D InnerCardImage { get; set; }    



    public Godot.Collections.Dictionary ToDictionary()
    {
        var dict = new Godot.Collections.Dictionary();
        dict["CardName"] = CardName;
        // Stored by name and parsed back with Enum.TryParse, where an unknown name becomes
        // ElementType.NONE.
        dict["Element"] = CardElement.ToString();
        dict["Description"] = CardEffectDescription;
        dict["Cost"] = Cost;
        dict["Price"] = Price;
        // Stored as its integer value and cast back to the enum in FromDictionary.
        dict["Direction"] = (int)Direction;
        // This key holds the Effects array itself, and FromDictionary reads it back from the same
        // key.
        dict["EffectScriptPath"] = Effects;
        dict["Keywords"] = Keywords;
        dict["Artwork"] = InnerCardImage;
        return dict;
    }

    /// <summary>
    /// CardName, Element, Description, Cost, Price and Direction are read without a presence check.
    /// Effects, keywords and artwork fall back to empty arrays or null when their keys are absent.
    /// IsPlayed is never written, so a rebuilt card starts with it false.
    /// </summary>
    public static Card FromDictionary(Dictionary dict)
    {        
        return new Card
        {
            CardName = (string)dict["CardName"],
            CardElement = Enum.TryParse((string)dict["Element"], out ElementType element) ? element : ElementType.NONE,
            CardEffectDescription = (string)dict["Description"],
            Cost = (int)dict["Cost"],
            Price = (int)dict["Price"],
            Direction = (ArrowDirection)(int)dict["Direction"],
            Effects = dict.ContainsKey("EffectScriptPath") ? (Array<CardEffect>)dict["EffectScriptPath"] : new Array<CardEffect>(),
            Keywords = dict.ContainsKey("Keywords") ? (Array<string>)dict["Keywords"] : new Array<string>(),
            InnerCardImage = dict.ContainsKey("Artwork") ? dict["Artwork"].As<Texture2D>() : null,
        };
    }

    public override string ToString()
    {
        return $"{CardName} [{CardElement}]\n{CardEffectDescription}\nCost: {Cost}\nArrow: {Direction}";
    }

    /// <summary>
    /// Formats the card passed in, not this instance, and adds Price, which ToString leaves out.
    /// </summary>
    public string GetCardInfo(Card card)
    {
        return $"{card.CardName} [{card.CardElement}]\n{card.CardEffectDescription}\nCost: {card.Cost}\nPrice: {card.Price}\nArrow: {card.Direction}";
    }

    /// <summary>
    /// Subclasses can override this, and the base version only logs the play.
    /// </summary>
    public virtual void PlayCard()
    {
        GD.Print($"{CardName} (Direction: {Direction}) has been played.");
    }

}
