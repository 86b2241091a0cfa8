/*
 * Stores which turn state a player is in.
 */
using Godot;

public partial class PlayerState : Resource
{
    public enum State
    {
        IsWaiting,
        IsMyTurn,
        Dead,
    }

    [Export]
    public State CurrentState { set; get; } = State.IsWaiting;
}
