/*
 * Integer return and reason codes are defined here as compile-time constants on one class, grouped
 * by value range. Zero means success and small positive numbers are abort reasons. Sign-on rejects
 * sit in the fifties through the seventies, local client and option errors in the hundreds, and
 * communication failures are negative. Application-interface errors start at 2000. Callers compare
 * a returned int against these names; the class holds no state and no methods. Several names share
 * one value, so a number cannot always be turned back into a single name.
 */
namespace HybridStore.TSM
{
    /// <summary>
    /// Holds only public const int fields. C# copies each const value into every assembly that
    /// reads it when that assembly is compiled, so changing a number here only takes effect
    /// elsewhere after those assemblies are rebuilt. The constants are reached through the type
    /// name, so an instance of the class adds nothing.
    /// </summary>
    public class TsmRc
    {
        #region Common return codes
        /// <summary>
        /// DSM_RC_SUCCESSFUL and DSM_RC_OK are both 0, so a test against either name accepts the
        /// same result. A value-to-name table built from this class would find two names for 0.
        /// </summary>
        public const int DSM_RC_SUCCESSFUL = 0;
        public const int DSM_RC_OK = 0;
        /// <summary>
        /// -1 lies just above the negative communication codes, which start at -50, so a test such
        /// as rc &lt; 0 is true for this value and for every one of those codes.
        /// </summary>
        public const int DSM_RC_UNSUCCESSFUL = -1;
        #endregion

        /// <summary>
        /// Each DSM_RS_ABORT_ name has a DSM_RC_ABORT_ twin further down with the same number, so a
        /// reason can be compared against either family with the same result. Values run 1 to 18,
        /// 20 to 50 and 231 to 250. The numbers 19 and 51 to 230 are not used by this family, and
        /// 51 to 75 belong to the reject codes below.
        /// </summary>
        public const int DSM_RS_ABORT_SYSTEM_ERROR = 1;
        public const int DSM_RS_ABORT_NO_MATCH = 2;
        public const int DSM_RS_ABORT_BY_CLIENT = 3;
        public const int DSM_RS_ABORT_ACTIVE_NOT_FOUND = 4;
        public const int DSM_RS_ABORT_NO_DATA = 5;
        public const int DSM_RS_ABORT_BAD_VERIFIER = 6;
        public const int DSM_RS_ABORT_NODE_IN_USE = 7;
        public const int DSM_RS_ABORT_EXPDATE_TOO_LOW = 8;
        public const int DSM_RS_ABORT_DATA_OFFLINE = 9;
        public const int DSM_RS_ABORT_EXCLUDED_BY_SIZE = 10;
        public const int DSM_RS_ABORT_NO_STO_SPACE_SKIP = 11;
        /// <summary>
        /// DSM_RS_ABORT_NO_STO_SPACE_SKIP and DSM_RS_ABORT_NO_REPOSIT_SPACE are both 11. C# rejects
        /// two case labels with the same constant value at compile time, so a switch on the reason
        /// can list only one of them.
        /// </summary>
        public const int DSM_RS_ABORT_NO_REPOSIT_SPACE = 11;
        public const int DSM_RS_ABORT_MOUNT_NOT_POSSIBLE = 12;
        public const int DSM_RS_ABORT_SIZESTIMATE_EXCEED = 13;
        public const int DSM_RS_ABORT_DATA_UNAVAILABLE = 14;
        public const int DSM_RS_ABORT_RETRY = 15;
        public const int DSM_RS_ABORT_NO_LOG_SPACE = 16;
        public const int DSM_RS_ABORT_NO_DB_SPACE = 17;
        public const int DSM_RS_ABORT_NO_MEMORY = 18;
        /// <summary>
        /// Numbering skips 19 here, both in this family and in the DSM_RC_ABORT_ copy; no name in
        /// the class maps to 19.
        /// </summary>
        public const int DSM_RS_ABORT_FS_NOT_DEFINED = 20;
        public const int DSM_RS_ABORT_NODE_ALREADY_DEFED = 21;
        public const int DSM_RS_ABORT_NO_DEFAULT_DOMAIN = 22;
        public const int DSM_RS_ABORT_INVALID_NODENAME = 23;
        public const int DSM_RS_ABORT_INVALID_POL_BIND = 24;
        public const int DSM_RS_ABORT_DEST_NOT_DEFINED = 25;
        public const int DSM_RS_ABORT_WAIT_FOR_SPACE = 26;
        public const int DSM_RS_ABORT_NOT_AUTHORIZED = 27;
        public const int DSM_RS_ABORT_RULE_ALREADY_DEFED = 28;
        public const int DSM_RS_ABORT_NO_STOR_SPACE_STOP = 29;
        public const int DSM_RS_ABORT_LICENSE_VIOLATION = 30;
        public const int DSM_RS_ABORT_EXTOBJID_ALREADY_EXISTS = 31;
        public const int DSM_RS_ABORT_DUPLICATE_OBJECT = 32;
        public const int DSM_RS_ABORT_INVALID_OFFSET = 33;
        public const int DSM_RS_ABORT_INVALID_LENGTH = 34;
        public const int DSM_RS_ABORT_STRING_ERROR = 35;
        public const int DSM_RS_ABORT_NODE_NOT_AUTHORIZED = 36;
        public const int DSM_RS_ABORT_RESTART_NOT_POSSIBLE = 37;
        public const int DSM_RS_ABORT_RESTORE_IN_PROGRESS = 38;
        public const int DSM_RS_ABORT_SYNTAX_ERROR = 39;
        public const int DSM_RS_ABORT_DATA_SKIPPED = 40;
        public const int DSM_RS_ABORT_EXCEED_MAX_MP = 41;
        public const int DSM_RS_ABORT_NO_OBJSET_MATCH = 42;
        public const int DSM_RS_ABORT_PVR_ERROR = 43;
        public const int DSM_RS_ABORT_BAD_RECOGTOKEN = 44;
        public const int DSM_RS_ABORT_MERGE_ERROR = 45;
        public const int DSM_RS_ABORT_FSRENAME_ERROR = 46;
        public const int DSM_RS_ABORT_INVALID_OPERATION = 47;
        public const int DSM_RS_ABORT_STGPOOL_UNDEFINED = 48;
        public const int DSM_RS_ABORT_INVALID_DATA_FORMAT = 49;
        public const int DSM_RS_ABORT_DATAMOVER_UNDEFINED = 50;
        /// <summary>
        /// After 50 the abort range resumes at 231, leaving 51 to 230 free of abort names. The
        /// reject and client codes declared later use parts of that gap; for example, 51 is
        /// DSM_RC_REJECT_NO_RESOURCES and 101 is DSM_RC_USER_ABORT.
        /// </summary>
        public const int DSM_RS_ABORT_INVALID_MOVER_TYPE = 231;
        public const int DSM_RS_ABORT_ITEM_IN_USE = 232;
        public const int DSM_RS_ABORT_LOCK_CONFLICT = 233;
        public const int DSM_RS_ABORT_SRV_PLUGIN_COMM_ERROR = 234;
        public const int DSM_RS_ABORT_SRV_PLUGIN_OS_ERROR = 235;
        public const int DSM_RS_ABORT_CRC_FAILED = 236;
        public const int DSM_RS_ABORT_INVALID_GROUP_ACTION = 237;
        public const int DSM_RS_ABORT_DISK_UNDEFINED = 238;
        public const int DSM_RS_ABORT_BAD_DESTINATION = 239;
        public const int DSM_RS_ABORT_DATAMOVER_NOT_AVAILABLE = 240;
        public const int DSM_RS_ABORT_STGPOOL_COPY_CONT_NO = 241;
        public const int DSM_RS_ABORT_RETRY_SINGLE_TXN = 242;
        public const int DSM_RS_ABORT_TOC_CREATION_FAIL = 243;
        public const int DSM_RS_ABORT_TOC_LOAD_FAIL = 244;
        public const int DSM_RS_ABORT_PATH_RESTRICTED = 245;
        public const int DSM_RS_ABORT_NO_LANFREE_SCRATCH = 246;
        public const int DSM_RS_ABORT_INSERT_NOT_ALLOWED = 247;
        public const int DSM_RS_ABORT_DELETE_NOT_ALLOWED = 248;
        public const int DSM_RS_ABORT_TXN_LIMIT_EXCEEDED = 249;
        public const int DSM_RS_ABORT_OBJECT_ALREADY_HELD = 250;
        /// <summary>
        /// Every DSM_RS_ABORT_ name and value above is repeated here under a DSM_RC_ABORT_ name.
        /// Keeping each twin equal is what lets code compare against either family interchangeably;
        /// if one number is changed alone, the families no longer agree.
        /// </summary>
        public const int DSM_RC_ABORT_SYSTEM_ERROR = 1;
        public const int DSM_RC_ABORT_NO_MATCH = 2;
        public const int DSM_RC_ABORT_BY_CLIENT = 3;
        public const int DSM_RC_ABORT_ACTIVE_NOT_FOUND = 4;
        public const int DSM_RC_ABORT_NO_DATA = 5;
        public const int DSM_RC_ABORT_BAD_VERIFIER = 6;
        public const int DSM_RC_ABORT_NODE_IN_USE = 7;
        public const int DSM_RC_ABORT_EXPDATE_TOO_LOW = 8;
        public const int DSM_RC_ABORT_DATA_OFFLINE = 9;
        public const int DSM_RC_ABORT_EXCLUDED_BY_SIZE = 10;
        /// <summary>
        /// As in the DSM_RS_ pair, DSM_RC_ABORT_NO_REPOSIT_SPACE and DSM_RC_ABORT_NO_STO_SPACE_SKIP
        /// share 11, here declared in the opposite order. Declaration order has no effect on the
        /// values.
        /// </summary>
        public const int DSM_RC_ABORT_NO_REPOSIT_SPACE = 11;
        public const int DSM_RC_ABORT_NO_STO_SPACE_SKIP = 11;
        public const int DSM_RC_ABORT_MOUNT_NOT_POSSIBLE = 12;
        public const int DSM_RC_ABORT_SIZESTIMATE_EXCEED = 13;
        public const int DSM_RC_ABORT_DATA_UNAVAILABLE = 14;
        public const int DSM_RC_ABORT_RETRY = 15;
        public const int DSM_RC_ABORT_NO_LOG_SPACE = 16;
        public const int DSM_RC_ABORT_NO_DB_SPACE = 17;
        public const int DSM_RC_ABORT_NO_MEMORY = 18;
        public const int DSM_RC_ABORT_FS_NOT_DEFINED = 20;
        public const int DSM_RC_ABORT_NODE_ALREADY_DEFED = 21;
        public const int DSM_RC_ABORT_NO_DEFAULT_DOMAIN = 22;
        public const int DSM_RC_ABORT_INVALID_NODENAME = 23;
        public const int DSM_RC_ABORT_INVALID_POL_BIND = 24;
        public const int DSM_RC_ABORT_DEST_NOT_DEFINED = 25;
        public const int DSM_RC_ABORT_WAIT_FOR_SPACE = 26;
        public const int DSM_RC_ABORT_NOT_AUTHORIZED = 27;
        public const int DSM_RC_ABORT_RULE_ALREADY_DEFED = 28;
        public const int DSM_RC_ABORT_NO_STOR_SPACE_STOP = 29;
        public const int DSM_RC_ABORT_LICENSE_VIOLATION = 30;
        public const int DSM_RC_ABORT_EXTOBJID_ALREADY_EXISTS = 31;
        public const int DSM_RC_ABORT_DUPLICATE_OBJECT = 32;
        public const int DSM_RC_ABORT_INVALID_OFFSET = 33;
        public const int DSM_RC_ABORT_INVALID_LENGTH = 34;
        public const int DSM_RC_ABORT_STRING_ERROR = 35;
        public const int DSM_RC_ABORT_NODE_NOT_AUTHORIZED = 36;
        public const int DSM_RC_ABORT_RESTART_NOT_POSSIBLE = 37;
        public const int DSM_RC_ABORT_RESTORE_IN_PROGRESS = 38;
        public const int DSM_RC_ABORT_SYNTAX_ERROR = 39;
        public const int DSM_RC_ABORT_DATA_SKIPPED = 40;
        public const int DSM_RC_ABORT_EXCEED_MAX_MP = 41;
        public const int DSM_RC_ABORT_NO_OBJSET_MATCH = 42;
        public const int DSM_RC_ABORT_PVR_ERROR = 43;
        public const int DSM_RC_ABORT_BAD_RECOGTOKEN = 44;
        public const int DSM_RC_ABORT_MERGE_ERROR = 45;
        public const int DSM_RC_ABORT_FSRENAME_ERROR = 46;
        public const int DSM_RC_ABORT_INVALID_OPERATION = 47;
        public const int DSM_RC_ABORT_STGPOOL_UNDEFINED = 48;
        public const int DSM_RC_ABORT_INVALID_DATA_FORMAT = 49;
        public const int DSM_RC_ABORT_DATAMOVER_UNDEFINED = 50;
        /// <summary>
        /// The upper abort block mirrors the DSM_RS_ range 231 to 250 exactly: twenty names in a
        /// row with no gap.
        /// </summary>
        public const int DSM_RC_ABORT_INVALID_MOVER_TYPE = 231;
        public const int DSM_RC_ABORT_ITEM_IN_USE = 232;
        public const int DSM_RC_ABORT_LOCK_CONFLICT = 233;
        public const int DSM_RC_ABORT_SRV_PLUGIN_COMM_ERROR = 234;
        public const int DSM_RC_ABORT_SRV_PLUGIN_OS_ERROR = 235;
        public const int DSM_RC_ABORT_CRC_FAILED = 236;
        public const int DSM_RC_ABORT_INVALID_GROUP_ACTION = 237;
        public const int DSM_RC_ABORT_DISK_UNDEFINED = 238;
        public const int DSM_RC_ABORT_BAD_DESTINATION = 239;
        public const int DSM_RC_ABORT_DATAMOVER_NOT_AVAILABLE = 240;
        public const int DSM_RC_ABORT_STGPOOL_COPY_CONT_NO = 241;
        public const int DSM_RC_ABORT_RETRY_SINGLE_TXN = 242;
        public const int DSM_RC_ABORT_TOC_CREATION_FAIL = 243;
        public const int DSM_RC_ABORT_TOC_LOAD_FAIL = 244;
        public const int DSM_RC_ABORT_PATH_RESTRICTED = 245;
        public const int DSM_RC_ABORT_NO_LANFREE_SCRATCH = 246;
        public const int DSM_RC_ABORT_INSERT_NOT_ALLOWED = 247;
        public const int DSM_RC_ABORT_DELETE_NOT_ALLOWED = 248;
        public const int DSM_RC_ABORT_TXN_LIMIT_EXCEEDED = 249;
        public const int DSM_RC_ABORT_OBJECT_ALREADY_HELD = 250;
        /// <summary>
        /// Sign-on reject codes fill 51 to 75, with 60 unused, so a value in that range is never an
        /// abort reason from this class. Three names in the run use other prefixes: SIGNONREJECT at
        /// 62 and 67, and CLIENT at 68. They are numbered in the same sequence.
        /// </summary>
        public const int DSM_RC_REJECT_NO_RESOURCES = 51;
        public const int DSM_RC_REJECT_VERIFIER_EXPIRED = 52;
        public const int DSM_RC_REJECT_ID_UNKNOWN = 53;
        public const int DSM_RC_REJECT_DUPLICATE_ID = 54;
        public const int DSM_RC_REJECT_SERVER_DISABLED = 55;
        public const int DSM_RC_REJECT_CLOSED_REGISTER = 56;
        public const int DSM_RC_REJECT_CLIENT_DOWNLEVEL = 57;
        public const int DSM_RC_REJECT_SERVER_DOWNLEVEL = 58;
        public const int DSM_RC_REJECT_ID_IN_USE = 59;
        public const int DSM_RC_REJECT_ID_LOCKED = 61;
        public const int DSM_RC_SIGNONREJECT_LICENSE_MAX = 62;
        public const int DSM_RC_REJECT_NO_MEMORY = 63;
        public const int DSM_RC_REJECT_NO_DB_SPACE = 64;
        public const int DSM_RC_REJECT_NO_LOG_SPACE = 65;
        public const int DSM_RC_REJECT_INTERNAL_ERROR = 66;
        public const int DSM_RC_SIGNONREJECT_INVALID_CLI = 67;
        public const int DSM_RC_CLIENT_NOT_ARCHRETPROT = 68;
        public const int DSM_RC_REJECT_LASTSESS_CANCELED = 69;
        public const int DSM_RC_REJECT_UNICODE_NOT_ALLOWED = 70;
        public const int DSM_RC_REJECT_NOT_AUTHORIZED = 71;
        public const int DSM_RC_REJECT_TOKEN_TIMEOUT = 72;
        public const int DSM_RC_REJECT_INVALID_NODE_TYPE = 73;
        public const int DSM_RC_REJECT_INVALID_SESSIONINIT = 74;
        public const int DSM_RC_REJECT_WRONG_PORT = 75;
        /// <summary>
        /// Local client errors start at 101 but are not contiguous: 103, 112, 140 to 142 and 144
        /// have no name.
        /// </summary>
        public const int DSM_RC_USER_ABORT = 101;
        public const int DSM_RC_NO_MEMORY = 102;
        /// <summary>
        /// DSM_RC_TA_COMM_DOWN is 2021 rather than a value in the surrounding hundreds. 2021 is
        /// also DSM_RC_INVALID_RETCODE and dozens of other names below, so a returned 2021 does not
        /// identify this condition on its own.
        /// </summary>
        public const int DSM_RC_TA_COMM_DOWN = 2021;
        public const int DSM_RC_FILE_NOT_FOUND = 104;
        public const int DSM_RC_PATH_NOT_FOUND = 105;
        public const int DSM_RC_ACCESS_DENIED = 106;
        public const int DSM_RC_NO_HANDLES = 107;
        public const int DSM_RC_FILE_EXISTS = 108;
        public const int DSM_RC_INVALID_PARM = 109;
        public const int DSM_RC_INVALID_HANDLE = 110;
        public const int DSM_RC_DISK_FULL = 111;
        public const int DSM_RC_PROTOCOL_VIOLATION = 113;
        public const int DSM_RC_UNKNOWN_ERROR = 114;
        public const int DSM_RC_UNEXPECTED_ERROR = 115;
        public const int DSM_RC_FILE_BEING_EXECUTED = 116;
        public const int DSM_RC_DIR_NO_SPACE = 117;
        public const int DSM_RC_LOOPED_SYM_LINK = 118;
        public const int DSM_RC_FILE_NAME_TOO_LONG = 119;
        public const int DSM_RC_FILE_SPACE_LOCKED = 120;
        /// <summary>
        /// DSM_RC_FINISHED is 121, not 0, so a test against DSM_RC_OK or DSM_RC_SUCCESSFUL does not
        /// match it. A caller waiting for this result has to compare against this name explicitly.
        /// </summary>
        public const int DSM_RC_FINISHED = 121;
        public const int DSM_RC_UNKNOWN_FORMAT = 122;
        public const int DSM_RC_NO_AUTHORIZATION = 123;
        public const int DSM_RC_FILE_SPACE_NOT_FOUND = 124;
        public const int DSM_RC_TXN_ABORTED = 125;
        public const int DSM_RC_SUBDIR_AS_FILE = 126;
        public const int DSM_RC_PROCESS_NO_SPACE = 127;
        public const int DSM_RC_PATH_TOO_LONG = 128;
        public const int DSM_RC_NOT_COMPRESSED = 129;
        public const int DSM_RC_TOO_MANY_BITS = 130;
        public const int DSM_RC_SYSTEM_ERROR = 131;
        public const int DSM_RC_NO_SERVER_RESOURCES = 132;
        public const int DSM_RC_FS_NOT_KNOWN = 133;
        public const int DSM_RC_NO_LEADING_DIRSEP = 134;
        public const int DSM_RC_WILDCARD_DIR = 135;
        public const int DSM_RC_COMM_PROTOCOL_ERROR = 136;
        public const int DSM_RC_AUTH_FAILURE = 137;
        public const int DSM_RC_TA_NOT_VALID = 138;
        public const int DSM_RC_KILLED = 139;
        /// <summary>
        /// DSM_RC_RETRY is 143, which is distinct from DSM_RC_ABORT_RETRY (15) and
        /// DSM_RC_ABORT_RETRY_SINGLE_TXN (242). A caller checking for a retry has to name whichever
        /// of these it means, because no two of them are equal.
        /// </summary>
        public const int DSM_RC_RETRY = 143;
        public const int DSM_RC_WOULD_BLOCK = 145;
        public const int DSM_RC_TOO_SMALL = 146;
        public const int DSM_RC_UNCLOSED = 147;
        public const int DSM_RC_NO_STARTING_DELIMITER = 148;
        public const int DSM_RC_NEEDED_DIR_DELIMITER = 149;
        public const int DSM_RC_UNKNOWN_FILE_DATA_TYPE = 150;
        public const int DSM_RC_BUFFER_OVERFLOW = 151;
        public const int DSM_RC_NO_COMPRESS_MEMORY = 154;
        public const int DSM_RC_COMPRESS_GREW = 155;
        public const int DSM_RC_INV_COMM_METHOD = 156;
        public const int DSM_RC_WILL_ABORT = 157;
        public const int DSM_RC_FS_WRITE_LOCKED = 158;
        public const int DSM_RC_SKIPPED_BY_USER = 159;
        public const int DSM_RC_TA_NOT_FOUND = 160;
        public const int DSM_RC_TA_ACCESS_DENIED = 161;
        public const int DSM_RC_FS_NOT_READY = 162;
        public const int DSM_RC_FS_IS_BAD = 163;
        public const int DSM_RC_FIO_ERROR = 164;
        public const int DSM_RC_WRITE_FAILURE = 165;
        public const int DSM_RC_OVER_FILE_SIZE_LIMIT = 166;
        public const int DSM_RC_CANNOT_MAKE = 167;
        public const int DSM_RC_NO_PASS_FILE = 168;
        public const int DSM_RC_VERFILE_OLD = 169;
        /// <summary>
        /// In this run, 170 to 172, 176 and 178 to 180 carry no name.
        /// </summary>
        public const int DSM_RC_INPUT_ERROR = 173;
        public const int DSM_RC_REJECT_PLATFORM_MISMATCH = 174;
        public const int DSM_RC_TL_NOT_FILE_OWNER = 175;
        public const int DSM_RC_UNMATCHED_QUOTE = 177;
        public const int DSM_RC_PS_MULTBCG = 181;
        public const int DSM_RC_PS_MULTACG = 182;
        public const int DSM_RC_PS_NODFLTMC = 183;
        public const int DSM_RC_TL_NOBCG = 184;
        public const int DSM_RC_TL_EXCLUDED = 185;
        public const int DSM_RC_TL_NOACG = 186;
        public const int DSM_RC_PS_INVALID_ARCHMC = 187;
        public const int DSM_RC_NO_PS_DATA = 188;
        public const int DSM_RC_PS_INVALID_DIRMC = 189;
        public const int DSM_RC_PS_NO_CG_IN_DIR_MC = 190;
        /// <summary>
        /// At 280, this is the only name between the end of the abort block at 250 and the TCA run
        /// that starts at 292.
        /// </summary>
        public const int DSM_RC_WIN32_UNSUPPORTED_FILE_TYPE = 280;
        /// <summary>
        /// DSM_RC_TCA_NOT_ROOT is 161, the same value as DSM_RC_TA_ACCESS_DENIED above, so the
        /// number alone cannot tell the two apart.
        /// </summary>
        public const int DSM_RC_TCA_NOT_ROOT = 161;
        /// <summary>
        /// All five of these TCA names carry 200, a value that appears nowhere else in the class. A
        /// returned 200 shows only that one of the five applies.
        /// </summary>
        public const int DSM_RC_TCA_ATTACH_SHR_MEM_ERR = 200;
        public const int DSM_RC_TCA_SHR_MEM_BLOCK_ERR = 200;
        public const int DSM_RC_TCA_SHR_MEM_IN_USE = 200;
        public const int DSM_RC_TCA_SHARED_MEMORY_ERROR = 200;
        public const int DSM_RC_TCA_SEGMENT_MISMATCH = 200;
        /// <summary>
        /// The TCA run continues from 292 to 299, with 293 and 296 unused.
        /// </summary>
        public const int DSM_RC_TCA_FORK_FAILED = 292;
        public const int DSM_RC_TCA_DIED = 294;
        public const int DSM_RC_TCA_INVALID_REQUEST = 295;
        public const int DSM_RC_TCA_SEMGET_ERROR = 297;
        public const int DSM_RC_TCA_SEM_OP_ERROR = 298;
        public const int DSM_RC_TCA_NOT_ALLOWED = 299;
        /// <summary>
        /// Option-file errors start at 400. The values 401 to 404, 407, 413 to 416 and 422 have no
        /// name.
        /// </summary>
        public const int DSM_RC_INVALID_OPT = 400;
        public const int DSM_RC_NO_HOST_ADDR = 405;
        public const int DSM_RC_NO_OPT_FILE = 406;
        public const int DSM_RC_MACHINE_SAME = 408;
        public const int DSM_RC_INVALID_SERVER = 409;
        public const int DSM_RC_INVALID_KEYWORD = 410;
        public const int DSM_RC_PATTERN_TOO_COMPLEX = 411;
        public const int DSM_RC_NO_CLOSING_BRACKET = 412;
        public const int DSM_RC_OPT_CLIENT_NOT_ACCEPTING = 417;
        public const int DSM_RC_OPT_CLIENT_DOES_NOT_WANT = 418;
        public const int DSM_RC_OPT_NO_INCLEXCL_FILE = 419;
        public const int DSM_RC_OPT_OPEN_FAILURE = 420;
        public const int DSM_RC_OPT_INV_NODENAME = 421;
        public const int DSM_RC_OPT_NODENAME_INVALID = 423;
        public const int DSM_RC_OPT_ERRORLOG_CONFLICT = 424;
        public const int DSM_RC_OPT_SCHEDLOG_CONFLICT = 425;
        public const int DSM_RC_CANNOT_OPEN_TRACEFILE = 426;
        public const int DSM_RC_CANNOT_OPEN_LOGFILE = 427;
        /// <summary>
        /// These codes sit in the 600s, grouped by tens: 600 and 601, then 610 to 615, then 620 to
        /// 622.
        /// </summary>
        public const int DSM_RC_DUP_LABEL = 600;
        public const int DSM_RC_NO_LABEL = 601;
        public const int DSM_RC_NLS_CANT_OPEN_TXT = 610;
        public const int DSM_RC_NLS_CANT_READ_HDR = 611;
        public const int DSM_RC_NLS_INVALID_CNTL_REC = 612;
        public const int DSM_RC_NLS_INVALID_DATE_FMT = 613;
        public const int DSM_RC_NLS_INVALID_TIME_FMT = 614;
        public const int DSM_RC_NLS_INVALID_NUM_FMT = 615;
        public const int DSM_RC_LOG_CANT_BE_OPENED = 620;
        public const int DSM_RC_LOG_ERROR_WRITING_TO_LOG = 621;
        public const int DSM_RC_LOG_NOT_SPECIFIED = 622;
        /// <summary>
        /// Values from 927 to 998 are sparse; the ten names here are the only ones in that range.
        /// </summary>
        public const int DSM_RC_NOT_ADSM_AUTHORIZED = 927;
        public const int DSM_RC_REJECT_USERID_UNKNOWN = 940;
        public const int DSM_RC_FILE_IS_SYMLINK = 959;
        public const int DSM_RC_DIRECT_STORAGE_AGENT_UNSUPPORTED = 961;
        public const int DSM_RC_FS_NAMESPACE_DOWNLEVEL = 963;
        public const int DSM_RC_SERVER_SUPPORTS_FUNC = 994;
        public const int DSM_RC_SERVER_AND_SA_SUPPORT_FUNC = 995;
        public const int DSM_RC_SERVER_DOWNLEVEL_FUNC = 996;
        public const int DSM_RC_STORAGEAGENT_DOWNLEVEL = 997;
        public const int DSM_RC_SERVER_AND_SA_DOWNLEVEL = 998;
        /// <summary>
        /// Communication failures are negative: -50 to -58, then -71 and -72, then -151 to -161
        /// with gaps, then -190, and -450 to -452 further down. Any of them fails a test of rc
        /// &gt;= 0.
        /// </summary>
        public const int DSM_RC_TCPIP_FAILURE = -50;
        public const int DSM_RC_CONN_TIMEDOUT = -51;
        public const int DSM_RC_CONN_REFUSED = -52;
        public const int DSM_RC_BAD_HOST_NAME = -53;
        public const int DSM_RC_NETWORK_UNREACHABLE = -54;
        public const int DSM_RC_WINSOCK_MISSING = -55;
        public const int DSM_RC_TCPIP_DLL_LOADFAILURE = -56;
        public const int DSM_RC_TCPIP_LOADFAILURE = -57;
        public const int DSM_RC_TCPIP_USER_ABORT = -58;
        public const int DSM_RC_TSM_FAILURE = -71;
        public const int DSM_RC_TSM_ABORT = -72;
        /// <summary>
        /// From here, every name through DSM_RC_3270COMM_MISSING_DLL is 2021, and so is the CPIC,
        /// TLI, IPX and DLL-load block further down. Since 2021 is the value of
        /// DSM_RC_INVALID_RETCODE, all of these names compare equal to that code and to each other.
        /// </summary>
        public const int DSM_RC_COMM_TIMEOUT = 2021;
        public const int DSM_RC_EMULATOR_INACTIVE = 2021;
        public const int DSM_RC_BAD_HOST_ID = 2021;
        public const int DSM_RC_HOST_SESS_BUSY = 2021;
        public const int DSM_RC_3270_CONNECT_FAILURE = 2021;
        public const int DSM_RC_NO_ACS3ELKE_DLL = 2021;
        public const int DSM_RC_EMULATOR_ERROR = 2021;
        public const int DSM_RC_EMULATOR_BACKLEVEL = 2021;
        public const int DSM_RC_CKSUM_FAILURE = 2021;
        public const int DSM_RC_3270COMMError_DLL = 2021;
        public const int DSM_RC_3270COMMError_GetProc = 2021;
        public const int DSM_RC_EHLLAPIError_DLL = 2021;
        public const int DSM_RC_EHLLAPIError_GetProc = 2021;
        public const int DSM_RC_EHLLAPIError_HostConnect = 2021;
        public const int DSM_RC_EHLLAPIError_AllocBuff = 2021;
        public const int DSM_RC_EHLLAPIError_SendKey = 2021;
        public const int DSM_RC_EHLLAPIError_PacketChk = 2021;
        public const int DSM_RC_EHLLAPIError_ChkSum = 2021;
        public const int DSM_RC_EHLLAPIError_HostTimeOut = 2021;
        public const int DSM_RC_EHLLAPIError_Send = 2021;
        public const int DSM_RC_EHLLAPIError_Recv = 2021;
        public const int DSM_RC_EHLLAPIError_General = 2021;
        public const int DSM_RC_PC3270_MISSING_DLL = 2021;
        public const int DSM_RC_3270COMM_MISSING_DLL = 2021;
        /// <summary>
        /// The NETB codes run from -151 to -161, with -153, -154, -156 and -157 unused.
        /// </summary>
        public const int DSM_RC_NETB_ERROR = -151;
        public const int DSM_RC_NETB_NO_DLL = -152;
        public const int DSM_RC_NETB_LAN_ERR = -155;
        public const int DSM_RC_NETB_NAME_ERR = -158;
        public const int DSM_RC_NETB_TIMEOUT = -159;
        public const int DSM_RC_NETB_NOTINST = -160;
        public const int DSM_RC_NETB_REBOOT = -161;
        public const int DSM_RC_NP_ERROR = -190;
        /// <summary>
        /// Every name from here through DSM_RC_CPIC_FUNC_LOADFAILURE is 2021. C# forbids two case
        /// labels with the same constant value, so a switch can name only one of these, or
        /// DSM_RC_INVALID_RETCODE, and that one label stands for all of them.
        /// </summary>
        public const int DSM_RC_CPIC_ALLOCATE_FAILURE = 2021;
        public const int DSM_RC_CPIC_TYPE_MISMATCH = 2021;
        public const int DSM_RC_CPIC_PIP_NOT_SPECIFY_ERR = 2021;
        public const int DSM_RC_CPIC_SECURITY_NOT_VALID = 2021;
        public const int DSM_RC_CPIC_SYNC_LVL_NO_SUPPORT = 2021;
        public const int DSM_RC_CPIC_TPN_NOT_RECOGNIZED = 2021;
        public const int DSM_RC_CPIC_TP_ERROR = 2021;
        public const int DSM_RC_CPIC_PARAMETER_ERROR = 2021;
        public const int DSM_RC_CPIC_PROD_SPECIFIC_ERR = 2021;
        public const int DSM_RC_CPIC_PROGRAM_ERROR = 2021;
        public const int DSM_RC_CPIC_RESOURCE_ERROR = 2021;
        public const int DSM_RC_CPIC_DEALLOCATE_ERROR = 2021;
        public const int DSM_RC_CPIC_SVC_ERROR = 2021;
        public const int DSM_RC_CPIC_PROGRAM_STATE_CHECK = 2021;
        public const int DSM_RC_CPIC_PROGRAM_PARAM_CHECK = 2021;
        public const int DSM_RC_CPIC_UNSUCCESSFUL = 2021;
        public const int DSM_RC_UNKNOWN_CPIC_PROBLEM = 2021;
        public const int DSM_RC_CPIC_MISSING_LU = 2021;
        public const int DSM_RC_CPIC_MISSING_TP = 2021;
        public const int DSM_RC_CPIC_SNA6000_LOAD_FAIL = 2021;
        public const int DSM_RC_CPIC_STARTUP_FAILURE = 2021;
        public const int DSM_RC_TLI_ERROR = 2021;
        public const int DSM_RC_IPXSPX_FAILURE = 2021;
        public const int DSM_RC_TLI_DLL_MISSING = 2021;
        public const int DSM_RC_DLL_LOADFAILURE = 2021;
        public const int DSM_RC_DLL_FUNCTION_LOADFAILURE = 2021;
        public const int DSM_RC_IPXCONN_REFUSED = 2021;
        public const int DSM_RC_IPXCONN_TIMEDOUT = 2021;
        public const int DSM_RC_IPXADDR_UNREACHABLE = 2021;
        public const int DSM_RC_CPIC_MISSING_DLL = 2021;
        public const int DSM_RC_CPIC_DLL_LOADFAILURE = 2021;
        public const int DSM_RC_CPIC_FUNC_LOADFAILURE = 2021;
        /// <summary>
        /// At -450 to -452, the SHM codes are the lowest values in the class.
        /// </summary>
        public const int DSM_RC_SHM_TCPIP_FAILURE = -450;
        public const int DSM_RC_SHM_FAILURE = -451;
        public const int DSM_RC_SHM_NOTAUTH = -452;
        /// <summary>
        /// Application-interface errors run from 2000 upward. In this stretch, 2003, 2005, 2013 and
        /// 2036 to 2040 are unused.
        /// </summary>
        public const int DSM_RC_NULL_OBJNAME = 2000;
        public const int DSM_RC_NULL_DATABLKPTR = 2001;
        public const int DSM_RC_NULL_MSG = 2002;
        public const int DSM_RC_NULL_OBJATTRPTR = 2004;
        public const int DSM_RC_NO_SESS_BLK = 2006;
        public const int DSM_RC_NO_POLICY_BLK = 2007;
        public const int DSM_RC_ZERO_BUFLEN = 2008;
        public const int DSM_RC_NULL_BUFPTR = 2009;
        public const int DSM_RC_INVALID_OBJTYPE = 2010;
        public const int DSM_RC_INVALID_VOTE = 2011;
        public const int DSM_RC_INVALID_ACTION = 2012;
        public const int DSM_RC_INVALID_DS_HANDLE = 2014;
        public const int DSM_RC_INVALID_REPOS = 2015;
        public const int DSM_RC_INVALID_FSNAME = 2016;
        public const int DSM_RC_INVALID_OBJNAME = 2017;
        public const int DSM_RC_INVALID_LLNAME = 2018;
        public const int DSM_RC_INVALID_OBJOWNER = 2019;
        public const int DSM_RC_INVALID_ACTYPE = 2020;
        /// <summary>
        /// Of all the names equal to 2021, this is the only one declared in numeric order among its
        /// neighbours. The others share its value, so mapping 2021 back to a name has to pick one
        /// of them.
        /// </summary>
        public const int DSM_RC_INVALID_RETCODE = 2021;
        public const int DSM_RC_INVALID_SENDTYPE = 2022;
        public const int DSM_RC_INVALID_PARAMETER = 2023;
        public const int DSM_RC_INVALID_OBJSTATE = 2024;
        public const int DSM_RC_INVALID_MCNAME = 2025;
        public const int DSM_RC_INVALID_DRIVE_CHAR = 2026;
        public const int DSM_RC_NULL_FSNAME = 2027;
        public const int DSM_RC_INVALID_HLNAME = 2028;
        public const int DSM_RC_NUMOBJ_EXCEED = 2029;
        public const int DSM_RC_NEWPW_REQD = 2030;
        public const int DSM_RC_OLDPW_REQD = 2031;
        public const int DSM_RC_NO_OWNER_REQD = 2032;
        public const int DSM_RC_NO_NODE_REQD = 2033;
        public const int DSM_RC_KEY_MISSING = 2034;
        public const int DSM_RC_KEY_BAD = 2035;
        public const int DSM_RC_BAD_CALL_SEQUENCE = 2041;
        public const int DSM_RC_INVALID_TSMBUFFER = 2042;
        public const int DSM_RC_TOO_MANY_BYTES = 2043;
        public const int DSM_RC_MUST_RELEASE_BUFFER = 2044;
        public const int DSM_RC_BUFF_ARRAY_ERROR = 2045;
        public const int DSM_RC_INVALID_DATABLK = 2046;
        public const int DSM_RC_ENCR_NOT_ALLOWED = 2047;
        public const int DSM_RC_OBJ_COMPRESSED = 2048;
        public const int DSM_RC_OBJ_ENCRYPTED = 2049;
        public const int DSM_RC_WILDCHAR_NOTALLOWED = 2050;
        public const int DSM_RC_POR_NOT_ALLOWED = 2051;
        public const int DSM_RC_NO_ENCRYPTION_KEY = 2052;
        public const int DSM_RC_ENCR_CONFLICT = 2053;
        /// <summary>
        /// After 2053 the codes move in small groups spaced by tens: 2060 to 2065, 2070, 2080 to
        /// 2082, 2090, 2100 to 2107, 2110 to 2114 and 2120.
        /// </summary>
        public const int DSM_RC_FSNAME_NOTFOUND = 2060;
        public const int DSM_RC_FS_NOT_REGISTERED = 2061;
        public const int DSM_RC_FS_ALREADY_REGED = 2062;
        public const int DSM_RC_OBJID_NOTFOUND = 2063;
        public const int DSM_RC_WRONG_VERSION = 2064;
        public const int DSM_RC_WRONG_VERSION_PARM = 2065;
        public const int DSM_RC_NEEDTO_ENDTXN = 2070;
        public const int DSM_RC_OBJ_EXCLUDED = 2080;
        public const int DSM_RC_OBJ_NOBCG = 2081;
        public const int DSM_RC_OBJ_NOACG = 2082;
        public const int DSM_RC_APISYSTEM_ERROR = 2090;
        public const int DSM_RC_DESC_TOOLONG = 2100;
        public const int DSM_RC_OBJINFO_TOOLONG = 2101;
        public const int DSM_RC_HL_TOOLONG = 2102;
        public const int DSM_RC_PASSWD_TOOLONG = 2103;
        public const int DSM_RC_FILESPACE_TOOLONG = 2104;
        public const int DSM_RC_LL_TOOLONG = 2105;
        public const int DSM_RC_FSINFO_TOOLONG = 2106;
        public const int DSM_RC_SENDDATA_WITH_ZERO_SIZE = 2107;
        public const int DSM_RC_INVALID_ACCESS_TYPE = 2110;
        public const int DSM_RC_QUERY_COMM_FAILURE = 2111;
        public const int DSM_RC_NO_FILES_BACKUP = 2112;
        public const int DSM_RC_NO_FILES_ARCHIVE = 2113;
        public const int DSM_RC_INVALID_SETACCESS = 2114;
        public const int DSM_RC_STRING_TOO_LONG = 2120;
        /// <summary>
        /// DSM_RC_MORE_DATA is 2200 and DSM_RC_BUFF_TOO_SMALL is 2210. Neither equals DSM_RC_OK, so
        /// a caller that treats them apart from failures has to test for them by value before any
        /// generic nonzero check.
        /// </summary>
        public const int DSM_RC_MORE_DATA = 2200;
        public const int DSM_RC_BUFF_TOO_SMALL = 2210;
        public const int DSM_RC_NO_API_CONFIGFILE = 2228;
        public const int DSM_RC_NO_INCLEXCL_FILE = 2229;
        public const int DSM_RC_NO_SYS_OR_INCLEXCL = 2230;
        public const int DSM_RC_REJECT_NO_POR_SUPPORT = 2231;
        /// <summary>
        /// The values 2300 to 2302 close the application-interface range; the next name jumps to
        /// 4580.
        /// </summary>
        public const int DSM_RC_NEED_ROOT = 2300;
        public const int DSM_RC_NEEDTO_CALL_BINDMC = 2301;
        public const int DSM_RC_CHECK_REASON_CODE = 2302;
        /// <summary>
        /// Encryption codes use only even values: 4580, 4582 and 4584.
        /// </summary>
        public const int DSM_RC_ENC_WRONG_KEY = 4580;
        public const int DSM_RC_ENC_NOT_AUTHORIZED = 4582;
        public const int DSM_RC_ENC_TYPE_UNKNOWN = 4584;
        /// <summary>
        /// Cluster codes run without a gap from 4600 to 4606, seven names in all.
        /// </summary>
        public const int DSM_RC_CLUSTER_INFO_LIBRARY_NOT_LOADED = 4600;
        public const int DSM_RC_CLUSTER_LIBRARY_INVALID = 4601;
        public const int DSM_RC_CLUSTER_LIBRARY_NOT_LOADED = 4602;
        public const int DSM_RC_CLUSTER_NOT_MEMBER_OF_CLUSTER = 4603;
        public const int DSM_RC_CLUSTER_NOT_ENABLED = 4604;
        public const int DSM_RC_CLUSTER_NOT_SUPPORTED = 4605;
        public const int DSM_RC_CLUSTER_UNKNOWN_ERROR = 4606;
        /// <summary>
        /// Each proxy reject value equals a sign-on reject value plus 5651. For example, 5702 is 51
        /// + 5651 (DSM_RC_REJECT_NO_RESOURCES), 5705 is 54 + 5651 (DUPLICATE_ID) and 5710 is 59 +
        /// 5651 (ID_IN_USE). Likewise, 5717 is 66 + 5651 (INTERNAL_ERROR) and 5722 is 71 + 5651
        /// (NOT_AUTHORIZED).
        /// </summary>
        public const int DSM_RC_PROXY_REJECT_NO_RESOURCES = 5702;
        public const int DSM_RC_PROXY_REJECT_DUPLICATE_ID = 5705;
        public const int DSM_RC_PROXY_REJECT_ID_IN_USE = 5710;
        public const int DSM_RC_PROXY_REJECT_INTERNAL_ERROR = 5717;
        public const int DSM_RC_PROXY_REJECT_NOT_AUTHORIZED = 5722;
        /// <summary>
        /// The remaining proxy codes, 5746 to 5749, do not follow that offset: 5746 minus 5651 is
        /// 95, which has no name in this class.
        /// </summary>
        public const int DSM_RC_PROXY_INVALID_FROMNODE = 5746;
        public const int DSM_RC_PROXY_INVALID_SERVERFREE = 5747;
        public const int DSM_RC_PROXY_INVALID_CLUSTER = 5748;
        public const int DSM_RC_PROXY_INVALID_FUNCTION = 5749;
        /// <summary>
        /// At 5801 and 5802, these are the highest values in the class, so an upper bound of 5802
        /// covers every positive named code.
        /// </summary>
        public const int DSM_RC_CRYPTO_ICC_ERROR = 5801;
        public const int DSM_RC_CRYPTO_ICC_CANNOT_LOAD = 5802;
    }
}
