namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
	/// <summary>
	/// The kinds of weis, weakest first: by points, then by the number of cards, then by rank
	/// (SchieberJassWeis.SortWeis sorts on this order and reverses it).
	/// </summary>
	public enum WEIS
	{
		NONE = 0,
		SEQUENCE_THREE,
		SEQUENCE_FOUR,
		QUARTET_TEN,
		QUARTET_QUEEN,
		QUARTET_KING,
		QUARTET_ACE,
		SEQUENCE_FIVE,
		QUARTET_NINE,
		SEQUENCE_SIX,
		QUARTET_JACK,
		SEQUENCE_SEVEN,
		SEQUENCE_EIGHT,
		SEQUENCE_NINE
	}
}
