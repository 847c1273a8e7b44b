/*
 * Holds one game-room invitation as public fields that the constructor sets in one step, with an
 * expiry test and a text form for logging.
 */
namespace JalvaNor.Cobra.Core.Model
{
	public class CobraInvitation2
	{
		public string InviterPlayerKey;
		public string InviterPlayerDisplayName;
		public string InviteeKey;
		public string RoomName;
		public int RoomId;
		public int NumTotalPlayers;
		public string GameType;
		public int ExpiresInSeconds;

		public CobraInvitation2(string inviterPlayerKey, string inviterPlayerDisplayName, string inviteeKey, string roomName, int roomId, int numTotalPlayers, string gameType, int expiresInSeconds)
		{
			this.InviterPlayerKey = inviterPlayerKey;
			this.InviterPlayerDisplayName = inviterPlayerDisplayName;
			this.InviteeKey = inviteeKey;
			this.RoomName = roomName;
			this.RoomId = roomId;
			this.NumTotalPlayers = numTotalPlayers;
			this.GameType = gameType;
			this.ExpiresInSeconds = expiresInSeconds;
		}

		/// <summary>
		/// Only a negative count reads as expired, so zero still counts as live; nothing in this
		/// class counts the value down, so whatever changes ExpiresInSeconds decides when this
		/// turns true.
		/// </summary>
		public bool IsExpired()
		{
			return this.ExpiresInSeconds < 0;
		}

		public override string ToString()
		{

			// RoomId and NumTotalPlayers are left out of this text.
			return "[CobraInvitation2{inviterPlayerKey=" + 	InviterPlayerKey + 
							", inviterPlayerDisplayName=" + InviterPlayerDisplayName + 
							", inviteeKey=" + InviteeKey + 
							", roomName=" +	RoomName + 
							", gameType=" +	GameType + 
							", expiresInSeconds=" +	ExpiresInSeconds + 
							"}]";
		}
	}
}
