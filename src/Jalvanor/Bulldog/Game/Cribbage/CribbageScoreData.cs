/*
 * Describes one scoring event: the player who gets the points, a message key naming the kind of
 * score and the number of points. The constants are the dotted key strings passed as that message.
 */
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.Cribbage
{
	public class CribbageScoreData
	{
		public const string GO = "game.cribbage.go";
		public const string FIFTEEN = "game.cribbage.fifteen";
		public const string PAIR = "game.cribbage.pair";
		public const string ROYAL_PAIR = "game.cribbage.royalPair";
		public const string DOUBLE_ROYAL_PAIR = "game.cribbage.royalDoublePair";
		public const string THIRTY_ONE = "game.cribbage.thirtyOne";
		public const string RUN = "game.cribbage.run";
		public const string FLUSH = "game.cribbage.flush";
		public const string HIS_HEELS = "game.cribbage.hisHeels";
		public const string HIS_KNOBS = "game.cribbage.hisKnobs";

		/// <summary>
		/// No checks are made, so the player may be null and the score may be zero or negative.
		/// </summary>
		public CribbageScoreData(CobraPlayer player, string message, int score)
		{
			Player = player;
			Message = message;
			Score = score;
		}

		public CobraPlayer Player { get; set; }

		public string Message { get; set; }

		public int Score { get; set; }
	}

}
