/*
 * Holds the string keys for the game's interaction prompts and automated quick-chat messages. The
 * controller uses them for its waiting prompts and raise announcements.
 */
namespace JalvaNor.Bulldog.StateGame.Manillen
{
    public class ManillenDefines : GeneralDefines
    {
        public const string TextDecideTrump = "game.manillen.choosetrumps";
        public const string TextTrumpBeingChosen = "game.manillen.trumpbeingchosen";
        public const string TextGoAlong = "game.manillen.goalong";
        public const string TextWaitForRaise = "game.manillen.waitforraise";
        public const string TextWaiForTeammate = "game.manillen.waitforteammate";

        public const string TextQuickChatGoAlong = "game.manillen.quickchat.goalong";
        public const string TextQuickChatCounter = "game.manillen.quickchat.counter";
    }
}
