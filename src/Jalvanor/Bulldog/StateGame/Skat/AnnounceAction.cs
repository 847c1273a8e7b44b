using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.StateGame.Skat
{
	/// <summary>
	/// Announce action used after a Contract is declared. Announces schneider, schwarz and/or open. Used by declarer.
	/// </summary>
	public class AnnounceAction : GameAction
	{
		#region constructors

		public AnnounceAction()
		{ }

		public AnnounceAction( bool schneider, bool schwarz, bool open )
		{
			Schneider = schneider;
			Schwarz = schwarz;
			Open = open;
		}
		#endregion

		#region public properties

		/// <summary>
		/// Get and set if the declarer announces to reach more than 90 points 
		/// </summary>
		/// <value><c>true</c> if announced; otherwise, <c>false</c>.</value>
		public bool Schneider { get; private set; }

		/// <summary>
		/// Get and set if the declarer announces to reach more 120 points or 30 let go
		/// </summary>
		/// <value><c>true</c> if announced; otherwise, <c>false</c>.</value>
		public bool Schwarz { get; private set; }

		/// <summary>
		/// Get and set if the game is played open
		/// </summary>
		/// <value><c>true</c> if played open; otherwise, <c>false</c>.</value>
		public bool Open { get; private set; }

		/// <summary>
		/// Returns whether no announcements were made
		/// </summary>
		/// <value><c>true</c> if nothing was announced; otherwise, <c>false</c>.</value>
		public bool Nothing
		{
			// True only when none of the three flags is set.
			get { return !Schneider && !Schwarz && !Open; }
		}
		#endregion

		public override void Execute( GameState currentState, GamePlayer player, bool sim )
		{
			// Assumes the state belongs to a SkatGame.
			SkatGame game = currentState.GameData as SkatGame;

			game.Schneider = Schneider;
			game.Schwarz = Schwarz;
			game.Open = Open;

			// Listeners are told before the forehand player is activated and play begins.
			game.DispatchContractSet();

			//Activate the first player to play
			game.ActivatePlayer( game.Forehand, true );

			ReturnState( new PlayCardState( game ) );
		}

		public override bool Equals( GameAction other )
		{
			AnnounceAction otherAction = other as AnnounceAction;

			if( otherAction == null )
				return false;

			return Schneider == otherAction.Schneider && Schwarz == otherAction.Schwarz && Open == otherAction.Open;
		}

		public override int GetHashCode()
		{
			// Only the first set flag counts, so e.g. schneider with and without open hash alike;
			// Equals still tells them apart.
			int hash = 1;

			if( Schneider )
				hash = 2;
			else if( Schwarz )
				hash = 3;
			else if( Open )
				hash = 4;

			return hash * 397;
		}

		/// <summary>
		/// Flags are stored under the same keys that FromCobraObject reads.
		/// </summary>
		public override CobraObject ToCobraObject()
		{
			CobraObject cobraObject = base.ToCobraObject();
			cobraObject.Put( "schneider", Schneider );
			cobraObject.Put( "schwarz", Schwarz );
			cobraObject.Put( "open", Open );
			return cobraObject;
		}

		public override void FromCobraObject( CobraObject data, CardGame game )
		{
			base.FromCobraObject( data, game );
			Schneider = data.GetBool( "schneider" );
			Schwarz = data.GetBool( "schwarz" );
			Open = data.GetBool( "open" );
		}

		public override string ToString()
		{
			return string.Format( "[AnnounceAction: Schneider={0}, Schwarz={1}, Open={2}, Nothing={3}]", Schneider, Schwarz, Open, Nothing );
		}
	}
}
