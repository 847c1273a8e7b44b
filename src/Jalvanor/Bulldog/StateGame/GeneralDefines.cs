/*
 * String ids shared by the state games: names for looking up card regions and keys for button
 * texts; BaseGame looks up "deck" and "hand" by these same literal values.
 */
namespace JalvaNor.Bulldog.StateGame
{
    public class GeneralDefines
    {
        public const string RegionIdTable = "table";
        public const string RegionIdDeck = "deck";
        public const string RegionIdLastTrick = "last-trick";
        public const string RegionNameHand = "hand";
        public const string RegionNameDiscardPile = "discard-pile";
        public const string TextRaise = "game.button.raise";
        public const string TextPass = "game.button.pass";
        public const string TextConfirm = "game.button.confirm";
        public const string TextYes = "game.button.yes";
        public const string TextNo = "game.button.no";
    }
}
