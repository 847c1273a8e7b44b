namespace JalvaNor.Cobra.Game.Model.RegionObject.Classic
{
	/// <summary>
	/// NONE is 0 and the four suits are 1 to 4, as SuitHelper.Random relies on.
	/// </summary>
	public enum SUIT
	{
		NONE = 0,
		SPADES = 1,
		HEARTS = 2,
		DIAMONDS = 3,
		CLUBS = 4
	}
}
