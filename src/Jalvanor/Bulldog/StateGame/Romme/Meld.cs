/*
 * Wraps a card combination as a meld. Both constructors build a new CardCombination from the given
 * one, so the copy constructor gives the copy its own combination object.
 */
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class Meld
    {
        public Meld(Meld m) : this(m.Combination)
        {

        }

        public Meld(CardCombination cardCombination)
        {
            Combination = new CardCombination(cardCombination);
        }

        #region public properties
        public CardCombination Combination
        {
            get;
            private set;
        }
        #endregion
    }
}
