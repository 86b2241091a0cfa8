/*
 * Spends five element units, drawn at random one at a time from elements still above zero, then
 * revives one random dead player at 12 health and broadcasts that player's new state through
 * GameManager. With fewer than five units in the pool, nothing happens.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Linq;
using Awesomecardgame.assets.Cards.Core;
using static System.Linq.Enumerable;

namespace Awesomecardgame.assets.Cards.Core.CardEffectClasses;

public partial class PhilosophersStone : CardEffect
{
    public override void Apply(EffectContext context)
    {
        if(context.ElementPool.Values.Sum() >= 5)
        {
            foreach (var _ in Range(0, 5))
            {
                // Rebuilt before each draw because the previous draw may have emptied an element;
                // since the total started at five or more, a positive entry remains for every
                // draw.
                var listElement = new List<string>();
                foreach (var key in context.ElementPool.Keys)
                {
                    if (context.ElementPool[key] > 0)
                    {
                        listElement.Add(key);
                    }
                }
                var elementPick = listElement[context.RNG.Next(listElement.Count)];
                context.ElementPool[elementPick] -= 1;
            }

            // Works on a copy so context.Players is left unchanged, and RemoveAll keeps only dead
            // players; if none are dead, the five spent units stay spent.
            var copyOfPlayerList =  new List<Player>(context.Players);
            copyOfPlayerList.RemoveAll(player => player.CurrentPlayerState != PlayerState.State.Dead);
            if (copyOfPlayerList.Count == 0) return;
            var randomIndex = context.RNG.Next(copyOfPlayerList.Count);
            var revivedPlayer = copyOfPlayerList[randomIndex];
            revivedPlayer.CurrentPlayerState = PlayerState.State.IsWaiting;
            revivedPlayer.Health = 12;
            GameManager.Instance.Rpc(nameof(GameManager.SyncPlayerData), revivedPlayer.GetMultiplayerAuthority(), revivedPlayer.PlayerName, (int)revivedPlayer.CurrentPlayerState, revivedPlayer.Health);
        }
    }

    public override void Modify(EffectModifyOperator effectModifyOperator, Enums.EffectModifyType type, int value)
    {
    }

    public override void Destroy(EffectContext context)
    {
    }

    public override void ResetToDefault()
    {
    }

}
