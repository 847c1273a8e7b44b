/*
 * Keeps one JassAI per player, keyed by player id, and routes game requests to them. AssignPlayers
 * must run before Init and the per-player calls, which only reach players already assigned; trump
 * changes go to every assigned AI, while trump choice, melds and votes go to the matching player's
 * AI.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Jass {
  public class JassAIContainer : BaseAIContainer<JassAI> {
    private BaseGame game;
    
    public JassAIContainer(BaseGame game) {
      this.game = game;
    }

    public override BaseGame Game {
      get {
        return this.game;
      }
    }

    public override void AssignPlayers(List<CobraPlayer> players) {
      foreach (CobraPlayer p in players) {
        // Casting through object defers the type check to run time, so a manager of another type
        // throws InvalidCastException here.
        aiBehaviours[p.Id()] = new JassAI((JassGameManager)(object)game.CGManager, p);
      }
    }
    
    public void Init() {
      foreach (JassAI ai in aiBehaviours.Values) {
        ai.Init();
      }
    }

    /// <summary>
    /// Returns null for a player with no assigned AI; callers must handle that.
    /// </summary>
    public TrumpModeInfo GetTrumpMode(CobraPlayer p, bool canPass) {
      JassAI ai = null;
      if (aiBehaviours.TryGetValue(p.Id(), out ai)) {
        return ai.GetTrumpMode(p, canPass);
      }
      return null;
    }

    public MeldInfo GetMeld(CobraPlayer p) {
      JassAI ai = null;
      if (aiBehaviours.TryGetValue(p.Id(), out ai)) {
        return ai.GetMeld(p);
      }
      return null;
    }

    public void SetTrump(TRUMPMODE mode, SUIT trump) {
      foreach (JassAI ai in aiBehaviours.Values) {
        ai.SetTrump(mode, trump);
      }
    }

    /// <summary>
    /// A vote for an unassigned player is silently dropped.
    /// </summary>
    public void SetVote(CobraPlayer player, MeldInfo info) {
      JassAI ai = null;
      if (aiBehaviours.TryGetValue(player.Id(), out ai)) {
        ai.SetVote(player, info);
      }
    }
  }
}
