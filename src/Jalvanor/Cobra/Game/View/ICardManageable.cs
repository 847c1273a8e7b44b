using JalvaNor.Cobra.Game.Manager;

namespace JalvaNor.Cobra.Game.View
{
	/// <summary>
	/// An object that the card game manager hands itself to.
	/// </summary>
	public interface ICardManageable
	{
		void SetManager(CardGameManager manager);
	}
}
