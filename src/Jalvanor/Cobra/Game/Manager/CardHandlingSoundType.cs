/*
 * Names the five card-handling sounds, numbered 0 to 4 in order.
 */
namespace JalvaNor.Cobra.Game.Manager
{
	public enum CardHandlingSoundType
	{
		DEAL,
		SHOVE_CARD,
		TAKE_CARD,
		PICK_UP_CARD,
		DISCARD_CARDS
	}
}
