/*
 * Holds the localization keys for President texts. The pass key feeds the pass chat message, and
 * the four debt keys match the strings PresidentController shows during the card exchange.
 */
using JalvaNor.Cobra.StateGame.General;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class PresidentDefines : GeneralDefines
    {
        public const string TextPass = "game.presidenten.pass";

        /// <summary>
        /// The "pay" keys are shown to the active giver, the "paying" keys to everyone else.
        /// </summary>
        public const string TextScumPayDebt = "game.presidenten.scum.pay.debt";
        public const string TextScumPayingDebt = "game.presidenten.scum.paying.debt";
        public const string TextPresidentPayDebt = "game.presidenten.president.pay.debt";
        public const string TextPresidentPayingDebt = "game.presidenten.president.paying.debt";

        public const string TextPresident = "game.presidenten.president";
        public const string TextVicePresident = "game.presidenten.vicepresident";
        public const string TextCitizen = "game.presidenten.citizen";
        public const string TextScum = "game.presidenten.scum";
    }
}
