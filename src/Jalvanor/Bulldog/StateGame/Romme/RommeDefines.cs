/*
 * Holds the region ids used by the Romme game: the stock and discard piles and fifteen meld areas,
 * adding to the ids in GeneralDefines.
 */
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Romme
{
	public class RommeDefines : GeneralDefines
	{
		/// <summary>
		/// Regions are looked up with GetRegion and compared by Id using these strings, so they
		/// must match the ids the regions carry.
		/// </summary>
		public const string StockPileId = "stock-pile";
		public const string DiscardPileId = "discard-pile";

		/// <summary>
		/// Meld slots are numbered 1 through 15.
		/// </summary>
		public const string MeldRegionOne = "meld-1";
		public const string MeldRegionTwo = "meld-2";
		public const string MeldRegionThree = "meld-3";
		public const string MeldRegionFour = "meld-4";
		public const string MeldRegionFive = "meld-5";
		public const string MeldRegionSix = "meld-6";
		public const string MeldRegionSeven = "meld-7";
		public const string MeldRegionEight = "meld-8";
		public const string MeldRegionNine = "meld-9";
		public const string MeldRegionTen = "meld-10";
		public const string MeldRegionEleven = "meld-11";
		public const string MeldRegionTwelve = "meld-12";
		public const string MeldRegionThirteen = "meld-13";
		public const string MeldRegionFourteen = "meld-14";
		public const string MeldRegionFifteen = "meld-15";
	}
}
