/*
 * Links a CobraPlayer to a numeric player id within a team and converts the pair to and from a
 * CobraObject under the keys playerId and player.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Game.Model
{
	public class TeamMember
	{

		private CobraPlayer player;
		/// <summary>
		/// Stored apart from the player object, so it is kept when Player is replaced through the
		/// setter.
		/// </summary>
		private int playerId;

		public TeamMember (CobraPlayer player, int playerId)
		{
			this.player = player;
			this.playerId = playerId;
		}

		public CobraPlayer Player
		{
			get { return player;}
			set { player = value;}
		}

		public int PlayerId
		{
			get { return playerId; }
		}

		public CobraObject ToCobraObject()
		{
			CobraObject o = new CobraObject();
			o.Put ("playerId", playerId);
			// Needs a non-null player, since it calls that player's own ToCobraObject.
			o.Put ("player", player.ToCobraObject ());
			
			return o;
		}

		public static TeamMember FromCobraObject(CobraObject o, Services services)
		{
			CobraPlayer cp = new CobraPlayer (o.GetObject ("player"), services);
			return new TeamMember (cp, o.GetInt ("playerId"));
		}
	}
}
