/*
 * Game model for President that adds a pass list and a finishing order to the base game, and
 * copies both into fresh lists when the game is copied. Play logic calls ResetPasses, PlayerPass
 * and PlayerFinished, which update those lists and raise the matching events. FinishedPlayers then
 * drives rewards, scoring and the next game's seating. The hand-counting helpers let play skip
 * empty hands and detect the end of a round.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class PresidentGame : BaseGame
    {
        public List<GamePlayer> PlayerPasses { get; private set; }
        public List<GamePlayer> FinishedPlayers { get; private set; }

        public PresidentGame()
        {
            PlayerPasses = new List<GamePlayer>();
            FinishedPlayers = new List<GamePlayer>();
        }

        public PresidentGame( PresidentGame game ) : base( game )
        {
            PlayerPasses = new List<GamePlayer>( game.PlayerPasses );
            FinishedPlayers = new List<GamePlayer>( game.FinishedPlayers );
        }

        public override Type CardDataType
        {
            get
            {
                return typeof( ClassicCard );
            }
        }

        public override CardGame Copy()
        {
            return new PresidentGame( this );
        }

        /// <summary>
        /// Rewards by finishing place: first 2, second 1, last of those finished so far -3, others
        /// 0, and -1 for a player not yet finished. A player who is last only so far counts as scum
        /// until someone else finishes.
        /// </summary>
        public override int CurrentReward( GamePlayer player )
        {
            int pos = FinishedPlayers.IndexOf( player );
            if( pos == 0 ) //President
                return 2;
            else if( pos == 1 ) //Vice-president
                return 1;
            else if( pos != -1 && pos == FinishedPlayers.Count - 1 ) //Scum
                return -3;
            else if( pos != -1 ) //Citizen
                return 0;
            else //Player still playing
                return -1;
        }

        public GamePlayer GetNextPlayerWithCards()
        {
            return GetNextPlayerWithCards( ActivePlayer );
        }

        /// <summary>
        /// Walks the seats from current via GetNextPlayer and stops at the first non-empty hand.
        /// Coming back to current returns null, so current's own hand is never chosen.
        /// </summary>
        public GamePlayer GetNextPlayerWithCards( GamePlayer current )
        {
            GamePlayer currentlyChecked = current;
            do
            {
                currentlyChecked = GetNextPlayer( currentlyChecked );
                if( currentlyChecked == current )
                    return null;
            }
            while( GetRegion( "hand", currentlyChecked ).Cards.Count <= 0 );

            return currentlyChecked;
        }

        public int CountPlayersWithCards()
        {
            int count = 0;
            foreach( GamePlayer player in Players )
            {
                if( GetRegion( "hand", player ).Cards.Count > 0 )
                    count++;
            }
            return count;
        }

        public void ResetPasses()
        {
            PlayerPasses.Clear();
            if( OnPlayerPassesClear != null )
            {
                OnPlayerPassesClear();
            }
        }

        public event Action OnPlayerPassesClear;

        public event Action<GamePlayer> OnPlayerPass;

        /// <summary>
        /// The event fires after the player is recorded, so handlers see the updated PlayerPasses.
        /// </summary>
        public void PlayerPass( GamePlayer player )
        {
            PlayerPasses.Add( player );
            if( OnPlayerPass != null )
            {
                OnPlayerPass( player );
            }
        }

        public event Action<GamePlayer> OnPlayerFinished;

        public void PlayerFinished( GamePlayer player )
        {
            FinishedPlayers.Add( player );
            if( OnPlayerFinished != null )
            {
                OnPlayerFinished( player );
            }
        }
    }
}
