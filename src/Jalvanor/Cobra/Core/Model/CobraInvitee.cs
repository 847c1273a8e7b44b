/*
 * Pairs a buddy with a status string. Both are set once in the constructor and only read
 * afterwards.
 */
namespace JalvaNor.Cobra.Core.Model
{
	public class CobraInvitee
	{
		private string status;
		private CobraBuddy buddy;
		
		public CobraInvitee(CobraBuddy buddy, string status) {
			this.buddy = buddy;
			this.status = status;
		}
		
		public CobraBuddy Buddy {
			get {
				return buddy;
			}
		}
		
		public string Status {
			get {
				return status;
			}
		}
	}
}
