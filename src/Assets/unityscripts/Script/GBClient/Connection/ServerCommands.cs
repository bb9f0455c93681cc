/*
 * Shared integer command codes for the login server and game servers, grouped by purpose:
 * authentication, players, research, Android install, version, multiplayer and encryption setup.
 * Most values are written in hex, but several are written in decimal and fall into the same 0x01xx
 * range, so check both spellings before adding a code. The values are plain constants with no
 * behaviour.
 */
namespace Assets.unityscripts.Script.GBClient.Connection {
    public class ServerCommands {

        // Common commands for login server and game servers

        // register a user on the a login server
        public const int REGISTER_USER = 16;

        // verify a scientist code on the login server
        public const int VERIFY_SCIENTIST_CODE = 17;

        // authentication commands
        public const int AUTHENTICATION = 1;
        /// <summary>
        /// Codes 1, 2, 3 (RES_FETCH_ALL further down), 6, 7, 16 and 17 are small decimal codes that
        /// sit outside the 0x01xx, 0x02xx and 0x03xx groups.
        /// </summary>
        public const int REFRESH_AUTH_TOKEN = 2;

        // player commands
        public const int FETCH_PLAYERS = 0x0102;

        // fetch players is split in two commands for avatar image data
        public const int FETCH_PLAYERS_FOR_AVATAR_IMAGES = 298;


        public const int SEND_PLAYER_PICTURE = 0x0105;
        public const int GET_LOGS = 0x0106;
        public const int GET_UPDATE_URL = 0x0107;
        public const int SEND_LOG = 0x0108;
        public const int SEND_ERROR_LOG = 0x0109;
        public const int CLOSE_CONNECTION = 0x010a;
        public const int ADD_NEW_PLAYER = 0x010b;
        public const int START_FILE_SEND = 0x010d;
        public const int SEND_FILE_CHUNK = 0x010e;
        public const int FILE_END = 0x010f;
        public const int GET_PLAYED_LEVELS = 0x0110;
        public const int ADD_PLAYED_LEVELS = 0x0111;
        public const int GET_PLAYER_REWARDS = 0x0112;
        public const int SEND_PLAYER_REWARDS = 0x0113;
        public const int GET_PLAYER_SETTINGS = 0x0114;
        public const int SEND_PLAYER_SETTINGS = 0x0115;
        public const int SEND_MODULE_STATS = 0x0116;
        public const int START_WEBSTART_SEND = 0x0117;
        public const int SEND_WEBSTART_CHUNK = 0x0118;
        public const int END_WEBSTART_SEND = 0x0119;
        public const int UPDATE_WEBSTART_VERSION = 0x011a;
        public const int IS_PLAYER_HIDDEN = 0x011b;
        public const int START_HELP_SEND = 0x011c;
        public const int SEND_HELP_CHUNK = 0x011d;
        public const int END_HELP_SEND = 0x011e;
        public const int UPDATE_HELP = 0x011f;
        public const int SEND_FEEDBACK = 0x0120;
        /// <summary>
        /// 303–305 are 0x012F–0x0131. Together with SUBMIT_HIGHSCORE 300 (0x012C) through
        /// GET_PLAYER_GROUPS 302 (0x012E), they run right up to RES_UPDATE_CACHE at 0x0132.
        /// </summary>
        public const int ADD_PLAYER_GROUP = 303;
        public const int EDIT_PLAYER_GROUP = 304;
        public const int DELETE_PLAYER_GROUP = 305;


        // research/QA commands
        public const int GET_GAMES = 0x0201;
        public const int GET_PLAYERS = 0x0202;
        public const int GET_RAWDATA = 0x0203;
        /// <summary>
        /// The RES_* codes continue the 0x01xx player range (0x0121–0x0126) even though they are
        /// listed with the 0x02xx research codes.
        /// </summary>
        public const int RES_QUERY_RIGHTS = 0x0121;
        public const int RES_CREATE = 0x0122;
        public const int RES_NEW_VERSION_START = 0x0123;
        public const int RES_NEW_VERSION_CHUNK = 0x0124;
        public const int RES_NEW_VERSION_END = 0x0125;
        public const int RES_DELETE = 0x0126;
        public const int VERIFY_QUESTIONNAIRE_CODE = 0x0128;

        // android install commands
        
        public const int ANDROID_SEND_INSTALLER_CHUNK=  0x110c;
        public const int ANDROID_END_INSTALLER_CHUNK_SEND = 0x110d;
        public const int ANDROID_START_INSTALLER_SEND = 0x110b;
        public const int START_MIDLET_SEND = 0x0129;

        // version numbers
        public const int GET_VERSION_NUMBER = 0x012b;
        /// <summary>
        /// 0x0127 lies between RES_DELETE (0x0126) and VERIFY_QUESTIONNAIRE_CODE (0x0128), not next
        /// to GET_VERSION_NUMBER.
        /// </summary>
        public const int UPDATE_WEBSTART_VERSION_NUMBER = 0x0127;

        public const int RES_UPDATE_CACHE = 0x0132;
        public const int RES_FETCH_ALL = 0x0003;

        public const int SUBMIT_HIGHSCORE = 300;
        public const int GET_HIGHSCORES = 301;
        public const int GET_PLAYER_GROUPS = 302;



		// MP

		public const int MP_CREATE_INSTANCE = 0x0301;
		public const int MP_GET_OPEN_INSTANCES = 0x0302;
		public const int MP_JOIN_INSTANCE = 0x0303;
		public const int MP_LEAVE_INSTANCE = 0x0304;
		public const int MP_INSTANCE_SEND_TILE_UPDATES = 0x0305;
		public const int MP_INSTANCE_GET_TILE_UPDATES = 0x0306;
		public const int MP_INSTANCE_LOG_IN = 0x0307;
		public const int MP_INSTANCE_LOG_OUT = 0x0308;
		public const int MP_GET_JOINED_INSTANCES = 0x0309;
		public const int MP_GET_INSTANCE_PLAYERS = 0x030A;
		public const int MP_CHECK_INSTANCE_UPDATES = 0x030B;
		public const int MP_GET_INSTANCE_TIME_LEFT = 0x030C;
		public const int MP_ADD_BOT_PLAYER = 0x030D;

		// encryption public key

		public const int ESTABLISH_DATA_ENCRYPTION = 6;
		public const int GET_PUBLIC_KEY_V2 = 7;

    }
}
