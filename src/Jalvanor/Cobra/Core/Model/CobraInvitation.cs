/*
 * Record of an invitation between two players: an id, the inviter and invitee, the seconds allowed
 * for a reply, and an attached data object. It does no parsing of its own. Values arrive only
 * through the constructor and are read back through properties.
 */
namespace JalvaNor.Cobra.Core.Model
{
	public class CobraInvitation
	{
		private int id;
		private CobraPlayer inviter;
		private CobraPlayer invitee;
		private int secondsForReply;
		private CobraObject data;
		
		public CobraInvitation(int id, CobraPlayer inviter, CobraPlayer invitee, int secondsForReply, CobraObject data) {
			this.id = id;
			this.inviter = inviter;
			this.invitee = invitee;
			this.secondsForReply = secondsForReply;
			this.data = data;
		}
		
		public int Id {
			get {
				return id;
			}
		}
		
		public CobraPlayer Inviter {
			get {
				return inviter;
			}
		}
		
		public CobraPlayer Invitee {
			get {
				return invitee;
			}
		}
		
		public int SecondsForReply {
			get {
				return secondsForReply;
			}
		}
		
		public CobraObject Data {
			get {
				return data;
			}
		}
	}
}
