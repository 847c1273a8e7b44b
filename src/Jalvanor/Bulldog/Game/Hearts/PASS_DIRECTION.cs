/*
 * Lists three pass directions: left, right and opposite.
 */
namespace JalvaNor.Bulldog.Game.Hearts
{
    public enum PASS_DIRECTION
    {
        /// <summary>
        /// First member, value 0, so default(PASS_DIRECTION) is LEFT.
        /// </summary>
        LEFT,
        RIGHT,
        OPPOSITE
    }
}
