/*
 * Holds one SkatAI per player id, all built on the same SkatGame, and passes hand checks, player
 * replacements and skat removal on to every stored AI.
 */
using System.Collections.Generic;

using JalvaNor.Bulldog.Game.Skat;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Skat{
  public class SkatAIContainer : AI.BaseAIContainer<SkatAI> {

    SkatGame game;

    public SkatAIContainer(SkatGame game) {
      this.game = game;
    }

    public override BaseGame Game {
      get {
        return game;
      }
    }

    public override void AssignPlayers(List<CobraPlayer> players) {
      foreach (CobraPlayer p in players) {
        // Assigning by index replaces any AI already stored under that id instead of failing.
        aiBehaviours[p.Id()] = new SkatAI(game);
      }
    }

    public void CheckOwnHands(CobraPlayer player = null) {
      foreach (KeyValuePair<int, SkatAI> kvp in aiBehaviours) {
        // A given player overrides the lookup, so every AI then checks that same player's hand.
        CobraPlayer p = player ?? Game.CGManager.GetPlayerById(kvp.Key);
        kvp.Value.CheckOwnHands(p);
      }
    }

    public override void PlayerReplaced(CobraPlayer newPlayer, CobraPlayer oldPlayer) {
      base.PlayerReplaced(newPlayer, oldPlayer);
      foreach (SkatAI ai in aiBehaviours.Values) {
        ai.ReplacePlayer(oldPlayer, newPlayer);
      }
    }

    public void RemoveSkat(CobraPlayer player) {
      foreach (SkatAI ai in aiBehaviours.Values) {
        ai.RemoveSkat(player);
      }
    }

    public SkatAI GetAI(CobraPlayer player) {
      SkatAI ai = null;
      // Yields null when no AI is stored for that id.
      aiBehaviours.TryGetValue(player.Id(), out ai);
      return ai;
    }

  }
}
