/*
 * Wires the President card game into the shared controller: it creates the PresidentGame and the
 * interaction panel, and it supplies the sort orders, layout and deck paths, the deal and the
 * scoring. Between games the finishing order is stored in game data and reused as the next seating
 * order, so the first and last seats hold the president and the scum. A later game is dealt by the
 * last seat and opens with a card exchange instead of normal play. The controller also reacts to
 * passes and state changes with chat and panel messages.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Presidenten.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.Region.Layout;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.StateGame.General.Controller;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class PresidentController : BaseController
    {
        private PresidentGame game;

        public PresidentController()
        {
        }

        /// <summary>
        /// Created on first access and then reused, so every caller sees the same PresidentGame.
        /// </summary>
        public override CardGame Game
        {
            get
            {
                if( null == game )
                {
                    game = new PresidentGame();
                }
                return game;
            }
        }

        public override IHumanInteraction InteractionPanel
        {
            get
            {
                // Built once around the base panel, which is cast to InteractionPanel.
                if( iaPanel == null )
                {
                    iaPanel = new PresidentInteractionPanel( (InteractionPanel)base.InteractionPanel ); 
                }
                return iaPanel;
            }
        }

        private PresidentInteractionPanel iaPanel = null;

        protected SpriteDictionary Sprites
        {
            get
            {
                // Loaded from Resources on each read; the score generator and Init take the
                // president and scum icons from it.
                return Resources.Load<SpriteDictionary>( "PresidentSprites" );
            }
        }

        public override IScoreScreenInfoGenerater ScoreScreenInfoGenerater
        {
            get
            {
                return new ScoreScreenInfoGeneraterPresident( Sprites.Get( "president" ), Sprites.Get( "scum" ) );
            }
        }

        protected override string GameName
        {
            get
            {
                return "president";
            }
        }

        protected override string GameVersion
        {
            get
            {
                return "2.0";
            }
        }

        protected override string LayoutDataPath
        {
            get
            {
                // The layout file is chosen by seat count; for example, four players load
                // GameConfig/Layout/presidenten_4.
                return "GameConfig/Layout/" + "presidenten" + "_" + game.Players.Count;
            }
        }

        protected override string DeckDataPath
        {
            get
            {
                return "GameConfig/DeckData/presidenten" + "_" + "data";
            }
        }

        protected override CardRegion StartRegion
        {
            get
            {
                return Game.GetRegion( "deck" );
            }
        }

        public override void Start()
        {
            // Registers named sort indices for suits and ranks, with the rank list running from
            // "2" down to "3"; both are set before base.Start is called.
            Game.SetSortIndex( "suit", new List<string>() {
                SuitHelper.NameFromSuit( SUIT.HEARTS ),
                SuitHelper.NameFromSuit( SUIT.CLUBS ),
                SuitHelper.NameFromSuit( SUIT.DIAMONDS ),
                SuitHelper.NameFromSuit( SUIT.SPADES )
            } );

            Game.SetSortIndex( "rank", new List<string>() {
                "2", "1", "13", "12", "11", "10", "9", "8", "7", "6", "5", "4", "3"
            } );

            base.Start();
        }

        protected override List<GamePlayer> CreatePlayerList()
        {
            object orderedList = null;
            if( null != GameData )
            {
                // orderedList is written by PrepareGameData at the end of a game; if it is absent
                // or not a List<GamePlayer>, the base player list is used.
                GameData.TryGetValue( "orderedList", out orderedList );
            }
            List<GamePlayer> playerlist = orderedList as List<GamePlayer>;
            if( null == playerlist )
            {
                playerlist = base.CreatePlayerList();
            }

            return playerlist;
        }

        protected override void Init( Dictionary<string, object> gameData )
        {
            base.Init( gameData );

            // Only the master shuffles and picks the dealer. The first game uses the player
            // returned by GetNextPlayer, and later games (gameData present) let the last seat, the
            // previous scum, deal.
            if( IsMaster )
            {
                StartRegion.Shuffle( CardRegion.ShuffleType.FULL );
                GamePlayer dealer = game.GetNextPlayer();

                if( null != gameData )
                {//runs every game after the first
                    dealer = game.Players.Last();
                }

                Game.Dealer = dealer;
            }

            if( gameData != null )
            {
                // Later games seat players in finishing order, so the last and first avatars get
                // the scum and president icons.
                GetAvatar( game.Players.Last()   ).avatarView.SetIcon( Sprites.Get( "scum" ) );
                GetAvatar( game.Players.First() ).avatarView.SetIcon( Sprites.Get( "president" ) );
            }

            CardRegion region = game.GetRegion( "hand", Me );
            // The local hand's layout is cast to GroupHandLayout and grouped by value, which
            // matches plays made of same-value cards.
            CardRegionView view = GetView( region );
            ( view.LayoutBehaviour as GroupHandLayout ).GroupedSort = new GroupByValueSort();
            game.OnPlayerPass += HandleOnPlayerPass;
        }

        /// <summary>
        /// Deals the deck into each hand using GetDealPattern. A first game (no GameData) starts
        /// normal play with the player after the dealer. Later games start with the dealer in
        /// ExchangeCardState with Scum set, so the scum gives first.
        /// </summary>
        protected override GameState CreateInitialState()
        {
            DealState dealState = new DealState( Game );
            dealState.FromRegion = game.GetRegion( "deck" );
            dealState.ToRegions = game.GetDealRegions( game.Dealer, "hand" );
            dealState.DealTimes = 1;
            dealState.DealPattern = GetDealPattern( game.Players.Count );
            dealState.DelayBetweenEachCard = .1f;
            dealState.DelayBetweenEachRegion = .1f;
            if( null == GameData )
            {
                dealState.NextPlayer = game.GetNextPlayer( game.Dealer );
                dealState.NextState = new PlayCardsState( game );
            }
            else
            {
                dealState.NextPlayer = game.Dealer;
                dealState.NextState = new ExchangeCardState( game, true );
            }
            return dealState;
        }

        /// <summary>
        /// Maps 4 to 7 players to a fixed list; for example, 5 players give {3, 4, 3, 1}. Any other
        /// count throws an exception.
        /// </summary>
        public static List<int> GetDealPattern( int players )
        {
            switch( players )
            {
                case 4:
                    return new List<int>() { 4, 5, 4 };

                case 5:
                    return new List<int>() { 3, 4, 3, 1 };

                case 6:
                    return new List<int>() { 3, 2, 3, 1 };

                case 7:
                    return new List<int>() { 2, 3, 2, 1 };

                default:
                    throw new System.Exception( "Invalid number of players, cannot provide legit deal pattern." );
            }
        }

        private void HandleOnPlayerPass( GamePlayer player )
        {
            DebugConsole.Log( "" + player.Name + " passed" );
            // Announces the pass through QuickChat as an automated message keyed by
            // PresidentDefines.TextPass.
            MonoSingleton<QuickChat>.Instance.Send( player.Data, QuickChat.QuickChatType.AUTOMATED_MESSAGE, PresidentDefines.TextPass );
        }

        protected override void GameStateChanged( GameState oldState, GameState newState )
        {
            // The panel is hidden on every transition so a message from the previous state does
            // not stay up; only an exchange state shows a new one below.
            this.InteractionPanel.Hide();
            base.GameStateChanged( oldState, newState );

            if( oldState is DealState )
            {
                // Once dealing ends, the local player's own regions switch to rank-then-suit
                // sorting.
                foreach( CardRegion region in this.Game.Regions )
                {
                    if( null != region.Owner && region.Owner.IsMe )
                    {
                        region.Sort = new RankSuitSort();
                    }
                }
            }

            if( newState is ExchangeCardState )
            {
                // The message key depends on the exchange direction and on whether the local
                // player is among those who must give a card now.
                bool actived = game.ActivePlayers.Contains( Me );

                ExchangeCardState exchange = newState as ExchangeCardState;
                if( null != exchange )
                {
                    if( exchange.Scum )
                    {
                        string state = actived ?
                            "game.presidenten.scum.pay.debt" : "game.presidenten.scum.paying.debt";
                        this.InteractionPanel.Show( state );
                    }
                    else
                    {
                        string state = actived ?
                            "game.presidenten.president.pay.debt" : "game.presidenten.president.paying.debt";
                        this.InteractionPanel.Show( state );
                    }
                }
            }
        }

        protected override void CalculateScores()
        {
            Dictionary<CobraPlayer, string> roleData = new Dictionary<CobraPlayer, string>();

            // The bonus follows the finishing index: for four finishers, indices 0 to 3 score 2,
            // 1, 0 and -3. Index 1 is tested before the last index, so with exactly two finishers
            // the second is vice-president, which agrees with PresidentGame.CurrentReward.
            for( int i = 0; i < game.FinishedPlayers.Count; i++ )
            {
                GamePlayer player = game.FinishedPlayers[i];

                int bonus;
                if( i == 0 )
                {
                    roleData.Add( player.Data, "president" );
                    bonus = 2;
                }
                else if( i == 1 )
                {
                    roleData.Add( player.Data, "vice-president" );
                    bonus = 1;
                }
                else if( i == game.FinishedPlayers.Count - 1 )
                {
                    roleData.Add( player.Data, "scum" );
                    bonus = -3;
                }
                else
                {
                    roleData.Add( player.Data, "citizen" );
                    bonus = 0;
                }
                PointManager.SetPoints( player.Data, bonus );
            }
        }

        protected override void PrepareGameData( System.Collections.Generic.Dictionary<string, object> gameData )
        {
            base.PrepareGameData( gameData );

            // Saves the finishing order so CreatePlayerList can seat the next game in that order.
            gameData["orderedList"] = game.FinishedPlayers;
        }

        /// <summary>
        /// Builds one single-member team per finisher, in finishing order. Only the first and last
        /// finishers get an icon, and each team's second line shows the localized role.
        /// </summary>
        public class ScoreScreenInfoGeneraterPresident : IScoreScreenInfoGenerater
        {
            private Sprite presidentIcon = null;
            private Sprite scumIcon = null;

            public ScoreScreenInfoGeneraterPresident( Sprite presidentIcon, Sprite scumIcon )
            {
                this.presidentIcon = presidentIcon;
                this.scumIcon = scumIcon;
            }

            public GameScore.ScreenInfo Generate( CardGame game, int rankingPoints )
            {
                GameScore.ScreenInfo si = new GameScore.ScreenInfo( rankingPoints );
                si.keyDraw = "game.scorescreen.title.neutral";
                si.showTotal = false;

                List<GamePlayer> orderedList = ( game as PresidentGame ).FinishedPlayers;
                for( int i = 0; i < orderedList.Count; i++ )
                {
                    GamePlayer gp = orderedList[i];
                    GameScore.TeamInfo ti = new GameScore.TeamInfo();
                    GameScore.MemberInfo mi = new GameScore.MemberInfo();
                    mi.player = gp.Data;

                    string role = LanguageManager.Singleton.GetValue( "game.presidenten.citizen" );
                    if( i == 0 )
                    {
                        ti.icon = presidentIcon;
                        role = LanguageManager.Singleton.GetValue( "game.presidenten.president" );
                    }
                    else if( i == 1 )
                    {
                        role = LanguageManager.Singleton.GetValue( "game.presidenten.vicepresident" );
                    }
                    else if( i == orderedList.Count - 1 )
                    {
                        ti.icon = scumIcon;
                        role = LanguageManager.Singleton.GetValue( "game.presidenten.scum" );
                    }
                    ti.line2 = role;
                    ti.members.Add( mi );

                    si.teams.Add( ti );
                }


                return si;
            }
        }
    }
}
