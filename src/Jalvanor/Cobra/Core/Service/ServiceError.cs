/*
 * A fixed set of error kinds, each a code and a default message. The class is sealed and its
 * constructor is private, so the static readonly fields are the only instances. ServiceException
 * carries one of them to describe a failure, and its Message embeds this type's ToString text.
 * ByCode turns a code string back into one of these fields and falls back to UNEXPECTED_ERROR for
 * anything it does not match.
 */
namespace JalvaNor.Cobra.Core.Service
{
	/// <summary>
	/// Equals is not overridden, so two ServiceError values are equal only when they are the same
	/// field. That works because ByCode returns the existing fields and never builds new ones.
	/// </summary>
	public sealed class ServiceError {
		// GLOBAL ERRORS
		public static readonly ServiceError SUCCESS									= new ServiceError("E00000", "Success");
		/// <summary>
		/// InvalidParamServiceException always passes this kind to its base, so every argument
		/// check in ServiceBase that fails carries INVALID_PARAMETER.
		/// </summary>
		public static readonly ServiceError INVALID_PARAMETER						= new ServiceError("E00001", "Invalid parameter");
		/// <summary>
		/// Services raises this kind when its User property is read while no application info is
		/// set.
		/// </summary>
		public static readonly ServiceError INTERNAL_ERROR							= new ServiceError("E95382", "Internal error");
		/// <summary>
		/// Also the fallback result of ByCode, so getting UNEXPECTED_ERROR back from a lookup can
		/// mean either this code or an unmatched one.
		/// </summary>
		public static readonly ServiceError UNEXPECTED_ERROR						= new ServiceError("E45370", "unexpected error");
		public static readonly ServiceError SERVICE_FAILED							= new ServiceError("E89827", "Service failed");
		public static readonly ServiceError SERVICE_TIMEOUT							= new ServiceError("E15688", "Service timeout");
		public static readonly ServiceError SERVICE_MAINTENACE						= new ServiceError("E71707", "Service maintenance");
		public static readonly ServiceError DATABASE_CONNECTION_FAILED				= new ServiceError("E53429", "Database connection failed");
		/// <summary>
		/// Codes are strings of "E" followed by five digits and are compared exactly. A new entry
		/// needs its own code, and it must also get a test in ByCode if it should be found from a
		/// code.
		/// </summary>
		public static readonly ServiceError USER_PROFILE_INCOMPLETE					= new ServiceError("E27624", "User profile incomplete");
		public static readonly ServiceError USER_EMAIL_INVALID						= new ServiceError("E15458", "User email invalid");
		public static readonly ServiceError USER_DISABLED							= new ServiceError("E44783", "User disabled");
		public static readonly ServiceError USER_NOT_FOUND							= new ServiceError("E12308", "User not found");
		public static readonly ServiceError USER_NOT_AUTHENTICATED					= new ServiceError("E53370", "User not authenticated");
		public static readonly ServiceError USER_NOT_VERIFIED						= new ServiceError("E22905", "User not verified");
		public static readonly ServiceError USER_TOKEN_EXPIRED						= new ServiceError("E99944", "User token expired");
		public static readonly ServiceError USER_DUPLICATE_USERNAME					= new ServiceError("E34978", "User duplicate username");
		public static readonly ServiceError USER_DUPLICATE_EMAIL					= new ServiceError("E82931", "User duplicate email");
		public static readonly ServiceError PASSWORD_INVALID						= new ServiceError("E76677", "Password invalid");
		public static readonly ServiceError PASSWORD_INCORRECT						= new ServiceError("E73550", "Password incorrect");
		public static readonly ServiceError PASSWORD_MISMATCH						= new ServiceError("E55762", "Password mismatch");
		public static readonly ServiceError LICENSE_NOT_ACTIVATED					= new ServiceError("E60923", "License not activated");
		public static readonly ServiceError LICENSE_ALREADY_ACTIVATED				= new ServiceError("E85128", "License already activated");
		public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED_MAX_USERS		= new ServiceError("E86880", "Token constraint violated max users");
        public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED_MAX_INSTALLATIONS = new ServiceError("E74632", "Token constraint violated max installations");
		public static readonly ServiceError TOKEN_CONSTRAINT_VIOLATED				= new ServiceError("E68249", "Token constraint violated");
		public static readonly ServiceError TICKET_DISABLED							= new ServiceError("E85382", "Ticket disabled");
		public static readonly ServiceError TICKET_NOT_FOUND						= new ServiceError("E20275", "Ticket not found");
		public static readonly ServiceError TICKET_EXPIRED							= new ServiceError("E77313", "Ticket expired");
		public static readonly ServiceError TICKET_USED								= new ServiceError("E86276", "Ticket used");
		public static readonly ServiceError SOURCE_TYPE_UNKNOWN						= new ServiceError("E44004", "Source type unknown");
		public static readonly ServiceError APPLE_SERVICES_FAILED					= new ServiceError("E60948", "Apple services failed");
		public static readonly ServiceError APPLE_PURCHASE_FAILED					= new ServiceError("E83162", "Apple purchase failed");
		public static readonly ServiceError APPLE_PURCHASE_HACKED					= new ServiceError("E90159", "Apple purchase hacked");
		public static readonly ServiceError APPLE_PURCHASE_UNAVAILABLE				= new ServiceError("E42205", "Apple purchase unavailable");
		public static readonly ServiceError APPLE_IMPORT_UNAVAILABLE				= new ServiceError("E71470", "Apple import unavailable");
		public static readonly ServiceError GOOGLE_ACCOUNT_NOT_VERIFIED				= new ServiceError("E42141", "Google account not verified");
		public static readonly ServiceError GOOGLE_PROFILE_INCOMPLETE				= new ServiceError("E84713", "Google profile incomplete");
		public static readonly ServiceError GOOGLE_SERVICES_FAILED					= new ServiceError("E15329", "Google services failed");
		public static readonly ServiceError FACEBOOK_ACCOUNT_NOT_VERIFIED			= new ServiceError("E39908", "Facebook account not verified");
		public static readonly ServiceError FACEBOOK_PROFILE_INCOMPLETE				= new ServiceError("E19681", "Facebook profile incomplete");
		public static readonly ServiceError FACEBOOK_SERVICES_FAILED				= new ServiceError("E94732", "Facebook services failed");
		public static readonly ServiceError FACEBOOK_FRIEND_NOT_INVITED				= new ServiceError("E39918", "Facebook friend not invited");
		public static readonly ServiceError BUDDY_NOT_FOUND							= new ServiceError("E69043", "Buddy not found");
		public static readonly ServiceError BUDDY_BLOCKED_USER						= new ServiceError("E65639", "Buddy blocked user");
		public static readonly ServiceError BUDDY_STATUS_UNKNOWN					= new ServiceError("E30479", "Buddy status unknown");
		public static readonly ServiceError BUDDY_INVALID_OPERATION					= new ServiceError("E30661", "Buddy invalid operation");
		public static readonly ServiceError USER_USERVALUE_INVALID					= new ServiceError("E30495", "Uservalue invalid");
		public static readonly ServiceError USER_USERVALUE_INVALID_CONTEXT			= new ServiceError("E96792", "Uservalue invalid context");
		public static readonly ServiceError USER_USERVALUE_NOT_FOUND				= new ServiceError("E99205", "Uservalue not found");
		public static readonly ServiceError PUSH_NOTIFICATION_ERROR					= new ServiceError("E61868", "Push notification error");
		public static readonly ServiceError DATATOKEN_NOT_FOUND						= new ServiceError("E92237", "Datatoken not found");
		public static readonly ServiceError APPLICATION_NOT_FOUND					= new ServiceError("E35344", "Application not found");
        public static readonly ServiceError USER_INVALID_USERDATA_MODIFICATION      = new ServiceError("E21048", "User invalid userdata modification");
		public static readonly ServiceError SMARTFOX_HOST_UNKOWN					= new ServiceError("E48612", "SFS host unknown");
		public static readonly ServiceError TOKEN_NOT_FOUND							= new ServiceError("E45900", "Token not found");
		public static readonly ServiceError TOKEN_ALREADY_ACTIVATED					= new ServiceError("E22019", "Token already activated");
		public static readonly ServiceError COMPETITION_NOT_FOUND					= new ServiceError("E66302", "Competition not found");
		/// <summary>
		/// The declaration spans two lines only for alignment; it is one field like the others.
		/// </summary>
		public static readonly ServiceError COMPETITION_EXTRAUSERINFO_REQUIREMENTS_NOT_SUPPLIED
																					= new ServiceError("E25957", "Competition extrauserinfo requirements not supplied");
		public static readonly ServiceError LEADERBOARD_NOT_FOUND					= new ServiceError("E66301", "Leaderboard not found");
		public static readonly ServiceError CAMPAIGN_NOT_FOUND						= new ServiceError("E25957", "Campaign not found");
		public static readonly ServiceError THEME_NOT_FOUND							= new ServiceError("E39216", "Theme not found");
		public static readonly ServiceError GAME_NOT_FOUND							= new ServiceError("E14746", "Game not found");
		public static readonly ServiceError DAILY_BONUS_NOT_APPLICABLE				= new ServiceError("E66557", "Daily bonus not applicable");
		public static readonly ServiceError ACHIEVEMENT_NOT_FOUND					= new ServiceError("E49229", "Achievement not found");
		public static readonly ServiceError ABORT_COMMAND							= new ServiceError("E25221", "Abort command");
		/// <summary>
		/// After this last field, any entry added here is reachable by code only once ByCode gets a
		/// matching test.
		/// </summary>
		public static readonly ServiceError CLAIM_PRIZE_FAILED						= new ServiceError("E24308", "Claim prize failed");
		
			
		
		// FIELDS
		private string code;
		/// <summary>
		/// code is the key that ByCode matches against. message is the default text that
		/// ServiceException exposes as DefaultErrorMessage.
		/// </summary>
		private string message;
		
		// CONSTRUCTOR
		private ServiceError(string code, string message) {
			this.code = code;
			this.message = message;
		}
		
		// GETTER + SETTER
        public string Code { get { return code; } }
        public string Message { get { return message; } }

		public override string ToString() {
			// For example, INVALID_PARAMETER renders as "ServiceError: Code=E00001,
			// Message=Invalid parameter".
			return string.Format("ServiceError: Code={0}, Message={1}", Code, Message);
		}
		
		// STATIC
		public static ServiceError ByCode(string code) {
			// Each test is an ordinal, case-sensitive string comparison, tried in order, and the
			// first match returns. For example, "E15688" fails the first four tests and returns
			// SERVICE_TIMEOUT, while "e15688", " E15688" and null match nothing.
			if(code == "E00000") return SUCCESS;
			if(code == "E95382") return INTERNAL_ERROR;
			if(code == "E45370") return UNEXPECTED_ERROR;
			if(code == "E89827") return SERVICE_FAILED;
			if(code == "E15688") return SERVICE_TIMEOUT;
			if(code == "E71707") return SERVICE_MAINTENACE;
			if(code == "E53429") return DATABASE_CONNECTION_FAILED;
			if(code == "E27624") return USER_PROFILE_INCOMPLETE;
			if(code == "E44783") return USER_DISABLED;
			if(code == "E12308") return USER_NOT_FOUND;
			if(code == "E53370") return USER_NOT_AUTHENTICATED;
			if(code == "E22905") return USER_NOT_VERIFIED;
			if(code == "E99944") return USER_TOKEN_EXPIRED;
			if(code == "E34978") return USER_DUPLICATE_USERNAME;
			if(code == "E82931") return USER_DUPLICATE_EMAIL;
			if(code == "E76677") return PASSWORD_INVALID;
			if(code == "E73550") return PASSWORD_INCORRECT;
			if(code == "E55762") return PASSWORD_MISMATCH;
			if(code == "E85382") return TICKET_DISABLED;
			if(code == "E20275") return TICKET_NOT_FOUND;
			if(code == "E77313") return TICKET_EXPIRED;
			if(code == "E86276") return TICKET_USED;
			if(code == "E44004") return SOURCE_TYPE_UNKNOWN;
			if(code == "E42141") return GOOGLE_ACCOUNT_NOT_VERIFIED;
			if(code == "E84713") return GOOGLE_PROFILE_INCOMPLETE;
			if(code == "E15329") return GOOGLE_SERVICES_FAILED;
			if(code == "E39908") return FACEBOOK_ACCOUNT_NOT_VERIFIED;
			if(code == "E19681") return FACEBOOK_PROFILE_INCOMPLETE;
			if(code == "E94732") return FACEBOOK_SERVICES_FAILED;
			if(code == "E39918") return FACEBOOK_FRIEND_NOT_INVITED;
			if(code == "E69043") return BUDDY_NOT_FOUND;
			if(code == "E65639") return BUDDY_BLOCKED_USER;
			if(code == "E30479") return BUDDY_STATUS_UNKNOWN;
			if(code == "E30661") return BUDDY_INVALID_OPERATION;
			if(code == "E30495") return USER_USERVALUE_INVALID;
			if(code == "E96792") return USER_USERVALUE_INVALID_CONTEXT;
			if(code == "E99205") return USER_USERVALUE_NOT_FOUND;
			if(code == "E61868") return PUSH_NOTIFICATION_ERROR;
			if(code == "E92237") return DATATOKEN_NOT_FOUND;
			if(code == "E35344") return APPLICATION_NOT_FOUND;
			if(code == "E21048") return USER_INVALID_USERDATA_MODIFICATION;
			if(code == "E45900") return TOKEN_NOT_FOUND;
			if(code == "E22019") return TOKEN_ALREADY_ACTIVATED;
			if(code == "E86880") return TOKEN_CONSTRAINT_VIOLATED_MAX_USERS;
			if(code == "E25957") return COMPETITION_EXTRAUSERINFO_REQUIREMENTS_NOT_SUPPLIED;
			if(code == "E66557") return DAILY_BONUS_NOT_APPLICABLE;
			// Reached for null, empty, unknown or differently cased codes, and for codes of any
			// field not tested above. The result is never null.
			return UNEXPECTED_ERROR;
		}
	}
}
