/*
 * Exchanges a card from the player's hand for a joker lying in a meld. The joker returns to the
 * hand and the card takes the joker's former index in the target region. Both cards are marked
 * known, then play ends on an empty hand or continues in PlayCardState. Equality, hashing,
 * serialization and ToString all extend the action with the two cards, which are stored by card id
 * under "switch-card" and "joker-card".
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;


namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class SwitchJoker : CardAction
    {
        public Card switchCard { get; private set; }
        public Card jokerCard  { get; private set; } 
        
        public SwitchJoker()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public SwitchJoker(Card card, Card joker, CardRegion region) : base(card, region)
        {
            switchCard = card;
            jokerCard = joker;
        }
        
        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            var game = (RommeGame)currentState.GameData;
            
            // The index is read before the joker moves, because moving it changes its region's
            // card list.
            var jokerIndex = jokerCard.Region.Cards.IndexOf(jokerCard);
            
            jokerCard.Region = game.GetRegion("hand", player);
            switchCard.Region = ToRegion;
            // Example with ToRegion as the joker's region: in meld [5, J, 7], jokerIndex is 1.
            // Removing J leaves [5, 7], the 6 joins wherever the region places it, and moving it
            // to index 1 gives [5, 6, 7].
            switchCard.Region.ChangeCardIndex(switchCard, jokerIndex);

            game.SetCardAsKnown(switchCard, true);
            game.SetCardAsKnown(jokerCard, true);

            if (game.GetRegion("hand", player).CardCount == 0)
            {
                game.DeactivateAllPlayers();
                ReturnState(new DelayedFinishedState(game, 1));
            }
            else
            {
                ReturnState(new PlayCardState(game));
            }
        }
        
        public override bool Equals(object other)
        {
            var action = other as SwitchJoker;
            // Equality looks only at the two cards, not at base fields.
            return action != null && switchCard.Equals(action.switchCard) && jokerCard.Equals(action.jokerCard);
        }

        public override int GetHashCode()
        {
            int hash = base.GetHashCode();
            // Multiplying by 397 before each XOR makes the result depend on field order as well as
            // on the values.
            hash = (hash * 397) ^ switchCard.GetHashCode();
            hash = (hash * 397) ^ jokerCard.GetHashCode();
            return hash;
        }
        
        public override CobraObject ToCobraObject()
        {
            var data = base.ToCobraObject();
            // Cards are stored by Data.Id, and FromCobraObject resolves them with game.GetCard.
            // That game must therefore contain cards with these ids.
            data.Put("switch-card", switchCard.Data.Id);
            data.Put("joker-card", jokerCard.Data.Id);
            return data;
        }

        public override void FromCobraObject(CobraObject data, CardGame game)
        {
            // The base data is restored first, then the two cards this action adds.
            base.FromCobraObject(data, game);

            switchCard = game.GetCard(data.GetString("switch-card"));
            jokerCard = game.GetCard(data.GetString("joker-card"));
        }
        
        public override string ToString()
        {
            return string.Format("[CardAction: switchCard={0}, jokerCard={1}]", switchCard, jokerCard);
        }
    }
}
