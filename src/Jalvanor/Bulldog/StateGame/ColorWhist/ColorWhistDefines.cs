/*
 * Holds the localization keys for colour whist prompts and the region id of the small misere
 * discard pile, which DiscardCardAction looks up.
 */
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
	public class ColorWhistDefines : GeneralDefines 
	{
		public const string AskBid = "game.kleurenwiezen.askbid";
		public const string WaitingForBid = "game.kleurenwiezen.waitingforbid";
		public const string DiscardOneCard = "game.kleurenwiezen.discardonecard";
		public const string ChooseAbondanceSuit = "game.kleurenwiezen.chooseabondancesuit";
		public const string ChooseSlamSuit = "game.kleurenwiezen.chooseslamsuit";
		
		public const string RegionIdDiscardSmallMisere = "discard-pile-smallmisere";
	}
}
