using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Cobra.Game.AI
{
	/// <summary>
	/// The AI of a game's computer players as the game drives it (BaseAIContainer implements it).
	/// </summary>
	public interface IAIContainer
	{
		void AssignPlayers(List<CobraPlayer> players);
		void PlayerReplaced(CobraPlayer newPlayer, CobraPlayer oldPlayer);
		void ResetAI();
		void SetDeck(List<IRegionObject> deck);
	}
}
