using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.AI
{
	/// <summary>
	/// One computer player's AI, as BaseAIContainer forwards the game's events to it.
	/// </summary>
	public interface IAIBehaviour
	{
		void ResetAI();
		void SetDeck(List<IRegionObject> deck);
		void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region);
		IRegionObject GetCardToPlay(CobraPlayer player, IRegion region);
	}
}
