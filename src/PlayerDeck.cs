/*
 * Holds a sequence of integers, copied into a private list when constructed, and exposes it only
 * for enumeration and printing.
 */
using Godot;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

public partial class PlayerDeck : Node, IEnumerable<int>
{
    private List<int> _cards = [];
    public PlayerDeck() { }
    public PlayerDeck(IEnumerable<int> cards) { _cards = new(cards); }
    public IEnumerator<int> GetEnumerator() => _cards.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    /// <summary>
    /// For example, the values 3, 7 and 1 print as "3, 7, 1".
    /// </summary>
    public override string ToString() => string.Join(", ", _cards);
}
