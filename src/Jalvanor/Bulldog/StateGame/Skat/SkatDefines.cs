/*
 * String constants for the Skat game, added to those inherited from GeneralDefines. They are a
 * region id plus keys under the "game.skat." prefix, grouped into bidding and skat-handling steps,
 * contract options, bid and announcement phrases, and scoring lines. Because they are const, their
 * values are copied into calling code at compile time, so changing a value needs every dependent
 * assembly rebuilt.
 */
using JalvaNor.Cobra.Game.Model.RegionObject;


namespace JalvaNor.Bulldog.StateGame.Skat
{
	public class SkatDefines : GeneralDefines
	{
		public const string RegionIdSkat = "skat";

		public const string BidButton = "game.skat.bidButton";
		public const string FollowButton = "game.skat.followButton";
		public const string ChooseSkat = "game.skat.chooseSkat";
		/// <summary>
		/// Several names differ from their values: IsFollowingOrPassing holds
		/// "game.skat.followProgress" and ContractBeingChosen holds "game.skat.trumpBeingChosen",
		/// so search usages by value as well as by name.
		/// </summary>
		public const string IsFollowingOrPassing = "game.skat.followProgress";
		public const string DecidingToTakeSkatOrNot = "game.skat.skatBeingChosen";
		public const string ContractBeingChosen = "game.skat.trumpBeingChosen";
		public const string SkatBeingTaken = "game.skat.skatBeingTaken";

		public const string KeepSkat = "game.skat.keepSkat";
		public const string DeclineSkat = "game.skat.declineSkat";
		public const string ChooseTrump = "game.skat.chooseTrump";
		public const string TakeSkat = "game.skat.takeSkat";
		public const string DiscardSkat = "game.skat.discardSkat";
		public const string Bid = "game.skat.bid";
		public const string Follow = "game.skat.follow";
		public const string BidProgress = "game.skat.bidProgress";
		/// <summary>
		/// The value is all lowercase, unlike the camel-case keys around it, so match it exactly
		/// wherever it is written out as text.
		/// </summary>
		public const string PreviousBid = "game.skat.previousbid";

		public const string Schneider = "game.skat.schneider";
		public const string Schwarz = "game.skat.schwarz";
		/// <summary>
		/// Ouvert holds "game.skat.open" rather than a key spelled ouvert, while NullOuvert keeps
		/// "nullouvert".
		/// </summary>
		public const string Ouvert = "game.skat.open";
		public const string Grand = "game.skat.grand";
		public const string Null = "game.skat.null";
		public const string NullOuvert = "game.skat.nullouvert";
		public const string Announce = "game.skat.announce";

		public const string ContractChosen = "game.skat.contractChosen";
		public const string HandGame = "game.skat.handGame";
		public const string SkatGame = "game.skat.skatGame";
		public const string AndAnnounce = "game.skat.andIAnnounce";
		public const string IPass = "game.skat.ipass";
		public const string IFollow = "game.skat.ifollow";
		public const string BidValue = "game.skat.bidValue";

		public const string ScoringWith = "game.skat.scoringWith";
		public const string ScoringAgainst = "game.skat.scoringAgainst";
		public const string ScoringGame = "game.skat.scoringGame";
		public const string ScoringHand = "game.skat.scoringHand";
		public const string ScoringSchneiderAchieved = "game.skat.scoringSchneiderAchieved";
		public const string ScoringSchneiderAnnounced = "game.skat.scoringSchneiderAnnounced";
		public const string ScoringSchwarzAchieved = "game.skat.scoringSchwarzAchieved";
		public const string ScoringSchwarzAnnounced = "game.skat.scoringSchwarzAnnounced";
		public const string ScoringOpen = "game.skat.scoringOpen";
		public const string ScoringTimes = "game.skat.scoringTimes";
	}
}
