/*
 * Keeps a private copy of an integer sequence that callers can only enumerate or turn into a
 * comma-separated string.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

// partial to prevent godot source generator from complaining
public partial class PlayerHand : Node, IEnumerable<int>
{
    private List<int> _cards = [];

    public PlayerHand() { }

    public PlayerHand(IEnumerable<int> cards)
    {
        // Copying into a new list means that later changes to the caller's collection do not reach
        // this hand.
        _cards = new(cards);
    }

    public IEnumerator<int> GetEnumerator() => _cards.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public override string ToString() => string.Join(", ", _cards);
}
