/// <summary>
/// Gathers screen and game names as string constants, read as Scenes.NAME. Being abstract with no
/// other members, the class cannot be instantiated directly and serves only as a table of names.
/// The first group covers startup, account, menu, lobby and tournament screens. Because these are
/// const, their values are copied into the code that uses them at compile time, so changing a value
/// only takes effect where the using code is rebuilt. Renaming a constant changes only the source
/// references, not the string.
/// </summary>
public abstract class Scenes
{
    /// <summary>
    /// Values do not always match the constant's spelling: PRELOADER_STATUS holds
    /// "Preloader_Status" but FULLCATALOG holds "FullCatalog", so match on the string itself.
    /// </summary>
    public const string INIT = "Init";
    public const string PRELOADER = "Preloader";
    public const string PRELOADER_STATUS = "Preloader_Status";
    public const string FIRST_RUN = "First_Run";
    public const string EULA = "EULA";
    public const string STANDARDPRIVATEPOLICYCHANGED = "StandardPrivatePolicyChanged";
    public const string REGISTER = "Register";
	public const string LOGIN = "Login";
	public const string DAILYBONUS = "DailyBonus";
	public const string CHANGE_PASSWORD = "Change_Password";
	public const string FORGOT_PASSWORD = "Forgot_Password";
	public const string EDIT_PROFILE = "Edit_Profile";
    public const string PROFILE_NOT_VALIDATED = "Profile_Not_Validated";
	public const string STORE = "Store";
	public const string DASHBOARD = "Dashboard";
    public const string KIOSK_DASHBOARD = "Kiosk_Dashboard";
    public const string GAME_DASHBOARD = "Game_Dashboard";
	public const string GAME_LOBBY = "Game_Lobby";
	public const string GAME_SCORE = "Game_Score";
    public const string FULLCATALOG = "FullCatalog";
	public const string HOW_TO_PLAY = "How_To_Play";
	public const string ACHIEVEMENTS = "Achievements";
    public const string REWARD = "Reward";
	public const string THEMES = "Themes";
	public const string MESSAGES = "Messages";
	public const string SETTINGS = "Settings";
	public const string TOURNAMENTS = "Tournaments";
	public const string INVITEPLAYERS = "InvitePlayers";
	public const string BUDDIES = "Buddies";
	public const string FINDBUDDY = "FindBuddy";
    public const string JOINTOURNAMENT = "JoinTournament";
	public const string RANKING = "Ranking";
	public const string SENDFEEDBACK = "SendFeedback";
	public const string STATEGAME = "StateGame";

	/// <summary>
	/// A blank line separates this second group of names from the screens above. Its values drop
	/// underscores and use mixed case, as WIZARDGAME holds "WizardGame".
	/// </summary>
	public const string SAMPLE = "Sample";
	public const string MANILLEN = "Manillen";
	public const string KLEURENWIEZEN = "Kleurenwiezen";
	public const string PRESIDENTEN = "Presidenten";
	public const string PIEKEZOT = "Piekezot";
	public const string GINRUMMY = "GinRummy";
	public const string WIEZEN = "Wiezen";
	public const string KLAVERJASSEN = "Klaverjassen";
	public const string HEARTS = "Hearts";
	public const string BIGTWO = "BigTwo";
	public const string BRIDGE = "Bridge";
	public const string CRIBBAGE = "Cribbage";
	public const string SKAT = "Skat";
	public const string JASS = "Jass";
	public const string BLACKJACK = "Blackjack";
	public const string BOTIFARRA = "Botifarra";
	public const string KINGEN = "Kingen";
	public const string MICHIGAN = "Michigan";
	public const string BELOTE = "Belote";
	public const string FRENCHTAROT = "FrenchTarot";
	public const string WIZARDGAME = "WizardGame";
	public const string SIXNIMMT = "SixNimmt";
	public const string RAGE = "Rage";
	public const string RUMMY = "Rummy";
	public const string SCHAFKOPF = "Schafkopf";
	public const string SCHATZMEISTER = "Schatzmeister";
	public const string DOPPELKOPF = "Doppelkopf";
}
