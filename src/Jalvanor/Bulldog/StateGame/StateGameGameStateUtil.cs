/*
 * Builds a JSON record of a played game on top of GameStateUtil's state object: the constructor
 * attaches three containers for actions, states and players, and the other methods fill them as
 * play goes on. Actions and states are stamped with the inherited time and their runtime type
 * name, and players are identified by user key, AI id and team.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Bulldog.Game;

namespace JalvaNor.Bulldog.StateGame
{
    public class StateGameGameStateUtil : GameStateUtil
    {
        protected JSONObject actions = new JSONObject();
        protected JSONObject states = new JSONObject();
        protected JSONObject players = new JSONObject();
        protected CardGame game;

        public StateGameGameStateUtil(string gameType, string version, CardGame game)
            : base(gameType, version)
        {
            state.AddField("actions", actions);
            state.AddField("states", states);
            state.AddField("players", players);
            this.game = game;
        }

        public virtual void SetPlayerInfo(CardGame game, bool addCardList)
        {
            // Clearing first means each call replaces the player list instead of appending a
            // second copy.
            this.players.Clear();
            foreach (GamePlayer player in game.Players)
            {
                JSONObject player_node = new JSONObject();

                if (player.Data.User != null) {
                    player_node.AddField("user-key", player.Data.User.Key);
                }
                if (player.Data.IsAI()) {
                    player_node.AddField("ai", player.Data.Id());
                }
                if (game.GetTeam(player) != null) {
                    player_node.AddField("team", game.GetTeam(player).Id);
                }
                if (addCardList) {
                    JSONObject cards = new JSONObject();
                    // Cards from all of the player's regions go into one flat list, so the region
                    // a card came from is not recorded.
                    foreach (CardRegion region in game.GetRegions(player)) {
                        foreach (Card card in region.Cards) {
                            cards.Add(CreateCardNode(card));
                        }
                    }
                    player_node.AddField("card-list", cards);
                }
                this.players.Add(player_node);
            }
        }

        public void AddAction(GamePlayer player, GameAction action)
        {
            JSONObject node = new JSONObject();
            // With a null player the node still gets time, type and action data, just no identity
            // fields; a player can carry both a user key and an AI id.
            if (player != null) {
                if (player.Data.User != null) {
                    node.AddField("user-key", player.Data.User.Key);
                }
                if (player.Data.IsAI()) {
                    node.AddField("ai", player.Data.Id());
                }
            }
            node.AddField("time", time);
            node.AddField("type", action.GetType().ToString());
            // The action serializes itself against the game given to the constructor, not a game
            // passed in per call.
            node.AddField("action", action.ToJSONObject(game));
            this.actions.Add(node);
        }

        public void AddState(GameState state)
        {
            JSONObject node = new JSONObject();
            node.AddField("time", time);
            node.AddField("type", state.GetType().ToString());
            node.AddField("state", state.ToJSONObject());
            this.states.Add(node);
        }

        public JSONObject CreateCardNode(Card card)
        {
            JSONObject node = new JSONObject();
            foreach (KeyValuePair<string, string> kv in card.Data.Properties) 
            {
                // Every card property except front and back is copied as a string field.
                if (kv.Key == "front" || kv.Key == "back") 
                {
                    continue;
                }
                node.AddField(kv.Key, kv.Value);
            }
            return node;
        }
    }
}
