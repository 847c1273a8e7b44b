/*
 * Builds a JSON array with one entry per player, holding the player's cards-left value, the user
 * key when the player has a user, and the AI id when the player is an AI. The array is then added
 * to the state through the base class's AddNode.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Michigan
{
    public class MichiganStateUtil : GameStateUtil
    {
        public MichiganStateUtil() : base("michigan", "1.0")
        {
        }

        public void SetCardsLeftPerPlayer(Dictionary<CobraPlayer, int> playerPerCardsLeft)
        {
            JSONObject cardLeft = new JSONObject();
            foreach (CobraPlayer player in playerPerCardsLeft.Keys)
            {
                JSONObject playerInfo = new JSONObject();
                int cardsLeft = 0;

                // Only negative counts are written, with their sign flipped. Any other count
                // leaves the field at 0.
                if (playerPerCardsLeft[player] < 0)
                {
                    cardsLeft = playerPerCardsLeft[player]*-1;
                }  
                playerInfo.AddField("cards-left",cardsLeft);
                if (player.User != null)
                {
                    playerInfo.AddField("user-key", player.User.Key);
                }
                if (player.IsAI())
                {
                    playerInfo.AddField("ai", player.Id());
                }
                cardLeft.Add(playerInfo);
            }

            AddNode(cardLeft);

        }
    }
}
