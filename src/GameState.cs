public class GameState
{
    /// <summary>
    /// Values run 0 to 8 in declaration order, so default(GameStates) is TurnStart.
    /// </summary>
    public enum GameStates
    {
        TurnStart,
        BossCardReveal,
        PlayerDraft,
        PlayerSequence,
        RiskDecision,
        BossPhase,
        ResolveCards,
        ElementalEffects,
        TurnEnd
    }
}
