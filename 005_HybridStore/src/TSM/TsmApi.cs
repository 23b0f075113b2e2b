using System;
using System.Runtime.InteropServices;

namespace HybridStore.TSM
{
    /// <summary>
    /// Данные для регистрации клиента и создания сессии в IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmInitExIn_t
    {
        public ushort stVersion;
        /// <summary>
        /// Sequential layout with Pack = 8 means field order and types must match the native struct
        /// exactly; moving or retyping any field shifts every later offset.
        /// </summary>
        public IntPtr apiVersionExP;

        /// <summary>
        /// LPStr strings are marshalled as pointers to ANSI copies that exist only for the call, so
        /// the native side must not keep these pointers.
        /// </summary>
        [MarshalAs(UnmanagedType.LPStr)]
        public string clientNodeNameP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string clientOwnerNameP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string clientPasswordP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string userNameP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string userPasswordP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string applicationTypeP;
        [MarshalAs(UnmanagedType.LPStr)]
        public string configfile;
        [MarshalAs(UnmanagedType.LPStr)]
        public string options;

        /// <summary>
        /// A single byte, so the delimiter must be one ANSI character.
        /// </summary>
        public byte dirDelimiter;
        public dsmBool_t useUnicode;
        public dsmBool_t bCrossPlatform;
        public dsmBool_t bService;
        public dsmBool_t bEncryptKeyEnabled;

        [MarshalAs(UnmanagedType.LPStr)]
        public string encryptionPasswordP;

        public dsmBool_t useTsmBuffers;
        /// <summary>
        /// Byte-sized, so the buffer count cannot exceed 255.
        /// </summary>
        public byte numTsmBuffers;
    }

    /// <summary>
    /// Результаты регистрации клиента и создания сессии.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmInitExOut_t
    {
        public ushort stVersion;
        public short userNameAuthorities;
        public short infoRC;

        /// <summary>
        /// ByValTStr with SizeConst = 65 embeds a fixed 65-byte buffer; the last byte holds the
        /// terminator, so at most 64 characters come back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string adsmServerName;

        public ushort serverVer;
        public ushort serverRel;
        public ushort serverLev;
        public ushort serverSubLev;
    };

    /// <summary>
    /// Данные для записи пользовательских сообщений в файл журнала на сервере IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmLogExIn_t
    {
        public ushort stVersion;
        public dsmLogSeverity severity;

        /// <summary>
        /// Fixed 8-byte inline field; a longer identifier is cut to 7 characters plus the
        /// terminator.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 8)]
        public string appMsgID;

        public dsmLogType logType;
        /// <summary>
        /// Pointer to a message the caller allocates and frees; it must stay valid until the
        /// logging call returns.
        /// </summary>
        public IntPtr message;

        /// <summary>
        /// The three 16-byte name fields each hold at most 15 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string appName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string osPlatform;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
        public string appVersion;
    }

    /// <summary>
    /// Данные о записи сообщения об ошибке в файл журнала сервера и в log.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmLogExOut_t
    {
        public ushort stVersion;
    }

    /// <summary>
    /// Список идентификаторов объектов.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmObjList
    {
        public ushort stVersion;
        /// <summary>
        /// Count of entries behind objId; it must equal the number of elements in that native
        /// array.
        /// </summary>
        public uint numObjId;
        /// <summary>
        /// Points to numObjId consecutive dsStruct64_t values that the caller owns for the duration
        /// of the call.
        /// </summary>
        public IntPtr objId;
    }

    /// <summary>
    /// Данные о переименовании объекта.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmRenameIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
        public byte repository;
        /// <summary>
        /// Pointer to a native object name structure the caller keeps alive during the rename.
        /// </summary>
        public IntPtr objNameP;

        /// <summary>
        /// Inline 1025-byte buffer for the new high-level name, so at most 1024 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
        public string newHl;

        /// <summary>
        /// Inline 257-byte buffer for the new low-level name, so at most 256 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
        public string newLl;

        public dsmBool_t merge;
        public dsStruct64_t objId;
    }

    /// <summary>
    /// Данные о результатах переименования объекта.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmRenameOut_t
    {
        public ushort stVersion;
    }

    /// <summary>
    /// Данные для передачи событий от программы-клиента в IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmRetentionEventIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
        public dsmEventType_t eventType;
        /// <summary>
        /// Embedded by value, not by pointer, so its layout sits inside this struct and follows its
        /// packing.
        /// </summary>
        public dsmObjList objList;
    }

    /// <summary>
    /// Данные о результатах передачи событий от программы-клиента в IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmRetentionEventOut_t
    {
        public ushort stVersion;
    }

    /// <summary>
    /// Атрибуты файлового пространства UNIX.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct dsmUnixFSAttrib
    {
        /// <summary>
        /// Tells how many bytes of fsInfo are meaningful; fsInfo can hold at most 499 characters
        /// plus the terminator.
        /// </summary>
        public ushort fsInfoLength;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
        public string fsInfo;
    }

    /// <summary>
    /// Данные для получения буфера с данными.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct getBufferDataIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
    }

    /// <summary>
    /// Данные о полученном буфере с данными.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct getBufferDataOut_t
    {
        public ushort stVersion;
        public byte tsmBufferHandle;

        /// <summary>
        /// Pointer to the native buffer, which stays the library's; numBytes is the data size.
        /// </summary>
        public IntPtr dataPtr;

        /// <summary>
        /// Number of valid bytes in the returned buffer.
        /// </summary>
        public uint numBytes;
    }

    /// <summary>
    /// Данные о привязке объекта к классу управления.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct mcBindKey
    {
        public ushort stVersion;

        /// <summary>
        /// 31-byte inline fields hold names of up to 30 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string mcName;

        public dsmBool_t backup_cg_exists;
        public dsmBool_t archive_cg_exists;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string backup_copy_dest;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
        public string archive_copy_dest;
    }

    /// <summary>
    /// Список групп.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct qryBackupGroups
    {
        public ushort stVersion;
        public byte groupType;

        [MarshalAs(UnmanagedType.LPStr)]
        public string fsName;

        [MarshalAs(UnmanagedType.LPStr)]
        public string owner;

        /// <summary>
        /// Identifies the group leader object whose group members are queried.
        /// </summary>
        public dsStruct64_t groupLeaderObjId;
        public byte objType;
    }

    /// <summary>
    /// Данные об объекте, для которого запрашивается прокси-узел.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct qryProxyNodeData
    {
        public ushort stVersion;

        [MarshalAs(UnmanagedType.LPStr)]
        public string targetNodeName;
    }

    /// <summary>
    /// Данные о правах доступа.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct qryRespAccessData
    {
        public ushort stVersion;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string node;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string owner;

        /// <summary>
        /// Embedded by value, so its size adds directly to this struct's layout.
        /// </summary>
        public S_dsmObjName objName;
        public dsmAccessType accessType;
        public uint ruleNumber;
    }

    /// <summary>
    /// Данные для запроса буфера.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct requestBufferIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
    }

    /// <summary>
    /// Данные о запрошенном буфере.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct requestBufferOut_t
    {
        public ushort stVersion;
        /// <summary>
        /// Handle of the native buffer; it must be passed back unchanged when sending or releasing
        /// that buffer.
        /// </summary>
        public byte tsmBufferHandle;

        public IntPtr dataPtr;

        /// <summary>
        /// Capacity of the supplied buffer; data sent through it must not exceed this length.
        /// </summary>
        public uint bufferLen;
    }

    /// <summary>
    /// Данные для освобождения буфера.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct releaseBufferIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
        /// <summary>
        /// Must be the handle obtained from the buffer request, together with the same data
        /// pointer.
        /// </summary>
        public byte tsmBufferHandle;

        public IntPtr dataPtr;
    }

    /// <summary>
    /// Данные об освобождении буфера.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct releaseBufferOut_t
    {
        public ushort stVersion;
    }

    /// <summary>
    /// Зарезервированные данные.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct reservedInfo_t
    {
        /// <summary>
        /// Placeholder fields kept only so the size and offsets match the native struct.
        /// </summary>
        public byte reserved1;
        public dsStruct64_t reserved2;
    }

    /// <summary>
    /// Данные для передачи буфера с данными на сервер IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct sendBufferDataIn_t
    {
        public ushort stVersion;
        public uint dsmHandle;
        /// <summary>
        /// Handle of a buffer previously obtained by request; numBytes must not exceed that
        /// buffer's bufferLen.
        /// </summary>
        public byte tsmBufferHandle;

        public IntPtr dataPtr;

        public uint numBytes;
    }

    /// <summary>
    /// Данные о передаче буфера с данными на сервер IBM Spectrum Protect.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct sendBufferDataOut_t
    {
        public ushort stVersion;
    }

    /// <summary>
    /// Перечисление, описывающее тип операций, в которые вовлечены объекты.
    /// </summary>
    public enum dsmSendType : int
    {
        /// <summary>
        /// Резервное копирование.
        /// </summary>
        stBackup = 0x00,

        /// <summary>
        /// Архивное копирование.
        /// </summary>
        stArchive = 0x01,

        /// <summary>
        /// Резервное копирование (ожидание ленты).
        /// </summary>
        stBackupMountWait = 0x02,

        /// <summary>
        /// Архивное копирование (ожидание ленты).
        /// </summary>
        stArchiveMountWait = 0x03
    }

    /// <summary>
    /// Перечисление, описывающее уровень приоритета при записи сообщений в log.
    /// </summary>
    public enum dsmLogSeverity
    {
        /// <summary>
        /// Низкий уровень.
        /// </summary>
        logSevInfo = 0,

        /// <summary>
        /// Средний уровень.
        /// </summary>
        logSevWarning = 1,

        /// <summary>
        /// Высокий уровень.
        /// </summary>
        logSevError = 2,

        /// <summary>
        /// Наивысший уровень.
        /// </summary>
        logSevSevere = 3,

        /// <summary>
        /// Values 4 and 5 have no description, but they stay so the numbering matches the native
        /// enum.
        /// </summary>
        logSevLicense = 4,

        logSevTryBuy = 5,
    }

    /// <summary>
    /// Перечисление, описывающее место записи сообщений.
    /// </summary>
    public enum dsmLogType
    {
        /// <summary>
        /// Отправка на сервер.
        /// </summary>
        logServer = 0,

        /// <summary>
        /// Локальная запись.
        /// </summary>
        logLocal = 1,

        /// <summary>
        /// На сервер и локально (совместно).
        /// </summary>
        logBoth = 2
    }

    /// <summary>
    ///  Структура, содержащая информацию о логе.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct logInfo
    {
        [MarshalAs(UnmanagedType.LPStr)]
        public string message;
        public dsmLogType logType;
    }

    /// <summary>
    /// Перечисление, описывающее возможные типы запросов.
    /// </summary>
    public enum dsmQueryType : int
    {
        /// <summary>
        /// Запрос на получение списка активных архивных объектов.
        /// </summary>
        qtArchive = 0x00,

        /// <summary>
        /// Запрос на получение списка активных и неактивных объектов резервных копий.
        /// </summary>
        qtBackup = 0x01,

        /// <summary>
        /// Запрос на получение списка активных резервных копий.
        /// </summary>
        qtBackupActive = 0x02,

        /// <summary>
        /// Запрос на получение списка файловых пространств.
        /// </summary>
        qtFilespace = 0x03,

        /// <summary>
        /// Запрос на получение списка классов управления.
        /// </summary>
        qtMC = 0x04,

        /// <summary>
        /// Reserved values keep the numbering continuous, so qtBackupGroups stays 0x09 and later
        /// members keep their values.
        /// </summary>
        qtReserved1 = 0x05,

        qtReserved2 = 0x06,
        qtReserved3 = 0x07,
        qtReserved4 = 0x08,

        /// <summary>
        /// Запрос на получение списка групп объектов резервных копий.
        /// </summary>
        qtBackupGroups = 0x09,

        /// <summary>
        /// Запрос на получение списка открытых групп файлов.
        /// </summary>
        qtOpenGroups = 0x0A,

        /// <summary>
        /// Reserved so qtProxyNodeAuth keeps the value 0x0C.
        /// </summary>
        qtReserved5 = 0x0B,

        /// <summary>
        /// Запрос на получение аутентифицирующих узлов для прокси-узла.
        /// </summary>
        qtProxyNodeAuth = 0x0C,

        /// <summary>
        /// Запрос на получение узлов-наследников для прокси-узла.
        /// </summary>
        qtProxyNodePeer = 0x0D
    }

    /// <summary>
    /// Структура, содержащая информацию об общих параметрах.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
    public struct optStruct
    {
        /// <summary>
        /// 1280-byte inline paths, so at most 1279 characters each.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        public string dsmiDir;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
        public string dsmiConfig;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string serverName;

        /// <summary>
        /// A 16-bit value; widening it would shift serverAddress and every later field.
        /// </summary>
        public short commMethod;

        /// <summary>
        /// Inline 1024-byte buffer, so at most 1023 characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
        public string serverAddress;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
        public string nodeName;

        public dsmBool_t compression;
        public dsmBool_t compressalways;
        public dsmBool_t passwordAccess;
    }
}
