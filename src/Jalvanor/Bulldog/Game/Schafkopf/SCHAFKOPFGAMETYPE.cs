using System.ComponentModel;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
    /// <summary>
    /// The games of Schafkopf, declared from the lowest to the highest: game strength is the value
    /// order (GetHigherGameType, GetLowerGameType, the announce checks). The descriptions are the
    /// language keys shown for each game.
    /// </summary>
    public enum SCHAFKOPFGAMETYPE
    {
        [Description("game.schafkopf.undefined")]
        UNDEFINED,
        [Description("game.schafkopf.acegame")]
        ACEGAME,
        [Description("game.schafkopf.wenz")]
        WENZ,
        [Description("game.schafkopf.suitsolo")]
        SUITSOLO,
        [Description("game.schafkopf.wenztout")]
        WENZTOUT,
        [Description("game.schafkopf.suitsolotout")]
        SUITSOLOTOUT,
        [Description("game.schafkopf.sie")]
        SIE
    }
}
