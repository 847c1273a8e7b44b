namespace JalvaNor.Bulldog.Game.Presidenten.Utils
{
	using System;

	/// <summary>
	/// Rules a room can play with, combined as flags in RoomData.Ruleset.
	/// </summary>
	[Flags]
	public enum Rules
	{
		None = 0,
		NoMultiPass = 1,
		AllowSameValue = 2,
		AllowMoreAmount = 4,
		AddIfSameValue = 8
	}
}
