/*
 * Declares managed mirrors of the native dsm client API's structures and enumerations so they can
 * be passed through P/Invoke marshaling. All structs except the two union types use sequential
 * layout with Pack = 8 and ANSI strings, so field order, field sizes and each fixed SizeConst
 * decide the native offsets. Inline char arrays are ByValTStr, whose SizeConst includes the
 * terminating null; pointer strings are LPStr. The explicit-layout unions overlap their members at
 * offset 0. 64-bit quantities travel as dsStruct64_t word pairs, which convert implicitly to and
 * from long.
 */
using System;
using System.Runtime.InteropServices;
#pragma warning disable CS1591 //Just ignore structure comments

namespace HybridStore.TSM;

/// <summary>
/// Members take declaration order, so atBackup is 0 and atArchive is 1, sent as a 4-byte int;
/// reordering them changes the numbers the native side receives.
/// </summary>
public enum dsmAccessType : int //dsmAccType_t
{
    atBackup,
    atArchive
}

/// <summary>
/// Field order and types must match the native session-info structure exactly; adding, removing or
/// reordering a field shifts every later offset.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct ApiSessInfo
{
    public ushort stVersion;

    /// <summary>
    /// 65 chars including the null, so at most 64 characters of host name fit; the marshaler
    /// truncates anything longer.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string serverHost;
    /// <summary>
    /// serverHost ends at byte 66, so one pad byte puts this ushort at offset 68.
    /// </summary>
    public ushort serverPort;

    /// <summary>
    /// Embedded by value, so dsmDate's fields sit inline here rather than behind a pointer.
    /// </summary>
    public dsmDate serverDate;

    /// <summary>
    /// 33-char buffer, at most 32 characters.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
    public string serverType;

    /// <summary>
    /// The server version is split across these four ushorts, for example 8, 1, 10 and 0 for a
    /// version written 8.1.10.0.
    /// </summary>
    public ushort serverVer;
    public ushort serverRel;
    public ushort serverLev;
    public ushort serverSubLev;

    /// <summary>
    /// 17-char buffer, at most 16 characters.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 17)]
    public string nodeType;
    /// <summary>
    /// These are single bytes rather than char, because a C# char field is two bytes and would
    /// shift every later offset.
    /// </summary>
    public byte fsdelim;
    public byte hldelim;
    public byte compression;
    public byte archDel;
    public byte backDel;

    /// <summary>
    /// Each field aligns to its own size, up to 8, so this 4-byte value starts on a 4-byte boundary
    /// after whatever padding the preceding bytes need.
    /// </summary>
    public UInt32 maxBytesPerTxn;
    public UInt16 maxObjPerTxn;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string id;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string owner;

    /// <summary>
    /// The 1280-char buffer is the same size as the path fields of S_envSetUp.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
    public string confFile;

    public byte opNoTrace;

    /// <summary>
    /// 31-char buffers cap this and the next names at 30 characters.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string domainName;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string policySetName;

    public dsmDate polActDate;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string dfltMCName;
    public ushort gpBackRetn;
    public ushort gpArchRetn;

    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string adsmServerName;

    /// <summary>
    /// dsmBool_t is int-backed, so this takes four bytes, not one.
    /// </summary>
    public dsmBool_t archiveRetentionProtection;
}

/// <summary>
/// bufferPtr is a raw address, and the marshaler copies only the pointer value, so the memory it
/// points at must stay allocated and unmoved (unmanaged or pinned) while native code can use it.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct DataBlk
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint bufferLen;

    /// dsUint32_t->unsigned int
    public uint numBytes;

    /// dsVoidPtr->dsFar*
    public System.IntPtr bufferPtr;

    /// dsUint32_t->unsigned int
    public uint numBytesCompressed;
}

/// <summary>
/// Mixes string kinds: owner is copied into a fixed 65-char buffer, while mcNameP is marshaled as a
/// pointer to a separately allocated null-terminated ANSI copy. objInfo is an untyped pointer
/// described by a ushort length, so at most 65535 bytes can be described.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct ObjAttr
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// char[DSM_MAX_OWNER_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string owner;

    /// dsStruct64_t
    public dsStruct64_t sizeEstimate;

    /// dsmBool_t->int
    public dsmBool_t objCompressed;

    /// dsUint16_t->unsigned short
    public ushort objInfoLength;

    /// dsVoidPtr->dsFar*
    public System.IntPtr objInfo;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string mcNameP;
}

/// <summary>
/// The offset and length are dsStruct64_t, so a long can be assigned directly; for example, offset
/// 4294967296 becomes hi 1, lo 0.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct PartialObjData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsStruct64_t
    public dsStruct64_t partialObjOffset;

    /// dsStruct64_t
    public dsStruct64_t partialObjLength;
}

/// <summary>
/// Worked layout: cgName fills bytes 0–30, one pad byte puts frequency at 32, destName fills 38–68,
/// three pad bytes put bLanFreeDest at 72, retainMin sits at 82, and the struct is 84 bytes. It is
/// embedded by value in S_qryRespMCDetailData.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_archDetailCG
{
    /// char[31]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string cgName;

    /// dsUint16_t->unsigned short
    public ushort frequency;

    /// dsUint16_t->unsigned short
    public ushort retainVers;

    /// dsUint8_t->unsigned char
    public byte copySer;

    /// dsUint8_t->unsigned char
    public byte copyMode;

    /// char[31]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string destName;

    /// dsmBool_t->int
    public dsmBool_t bLanFreeDest;

    /// dsmBool_t->int
    public dsmBool_t bSrvFreeDest;

    /// dsUint8_t->unsigned char
    public byte retainInit;

    /// dsUint16_t->unsigned short
    public ushort retainMin;
}

/// <summary>
/// Opens like S_archDetailCG but holds four ushort retention counts before the copy bytes, and it
/// ends at bSrvFreeDest.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_backupDetailCG
{
    /// char[31]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string cgName;

    /// dsUint16_t->unsigned short
    public ushort frequency;

    /// dsUint16_t->unsigned short
    public ushort verDataExst;

    /// dsUint16_t->unsigned short
    public ushort verDataDltd;

    /// dsUint16_t->unsigned short
    public ushort retXtraVers;

    /// dsUint16_t->unsigned short
    public ushort retOnlyVers;

    /// dsUint8_t->unsigned char
    public byte copySer;

    /// dsUint8_t->unsigned char
    public byte copyMode;

    /// char[31]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string destName;

    /// dsmBool_t->int
    public dsmBool_t bLanFreeDest;

    /// dsmBool_t->int
    public dsmBool_t bSrvFreeDest;
}

/// <summary>
/// fsType is a pointer string, so only its address lives in the struct. fsAttr is a union embedded
/// by value, sized to its largest member.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_dsmFSUpd
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string fsType;

    /// dsStruct64_t
    public dsStruct64_t occupancy;

    /// dsStruct64_t
    public dsStruct64_t capacity;

    /// dsmFSAttr
    public dsmFSAttr fsAttr;
}

/// <summary>
/// Fixed buffers of 1025, 1025 and 257 chars cap the first two names at 1024 characters and the
/// last at 256; longer managed strings are truncated. Its total size is 2308 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_dsmObjName
{
    /// char[DSM_MAX_FSNAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
    public string fs;

    /// char[DSM_MAX_HL_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
    public string hl;

    /// char[DSM_MAX_LL_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 257)]
    public string ll;

    /// dsUint8_t->unsigned char
    public byte objType;
}

/// <summary>
/// The three 1280-char paths are copied inline. argv is an untyped pointer, so any array it refers
/// to must be built and kept alive in unmanaged memory by the caller.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_envSetUp
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// char[DSM_MAX_RESPONSE_FILE_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
    public string dsmiDir;

    /// char[DSM_MAX_RESPONSE_FILE_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
    public string dsmiConfig;

    /// char[DSM_MAX_RESPONSE_FILE_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1280)]
    public string dsmiLog;

    /// dsmApplicationType->dsmApplicationType_t
    public System.IntPtr argv;

    /// char[DSM_MAX_FSNAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string logName;

    /// dsmBool_t->dsUint32_t
    public dsmBool_t reserved1;

    /// dsmBool_t->dsUint32_t
    public dsmBool_t reserved2;
}

/// <summary>
/// objName is an IntPtr, not an embedded S_dsmObjName, so the name struct must be placed in
/// unmanaged memory separately, for example with Marshal.StructureToPtr, and freed after the call.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryABackupData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsVoidPtr->dsFar*
    public System.IntPtr objName;
}

/// <summary>
/// Here, by contrast, the object name is embedded by value, so each copy of this struct carries the
/// full 2308 bytes of the name inline.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryARespBackupData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsmObjName
    public S_dsmObjName objName;

    /// dsUint32_t->unsigned int
    public uint copyGroup;

    /// char[DSM_MAX_MC_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string mcName;

    /// char[DSM_MAX_OWNER_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string owner;

    /// dsmDate
    public dsmDate insDate;

    /// dsUint16_t->unsigned short
    public ushort objInfolen;

    /// char[DSM_MAX_OBJINFO_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string objInfo;
}

/// <summary>
/// Both the name and the strings are passed as pointers; a null owner or descr goes to native code
/// as a null pointer. The four dsmDate bounds are embedded inline.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryArchiveData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsVoidPtr->dsFar*
    public System.IntPtr objName;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string owner;

    /// dsmDate
    public dsmDate insDateLowerBound;

    /// dsmDate
    public dsmDate insDateUpperBound;

    /// dsmDate
    public dsmDate expDateLowerBound;

    /// dsmDate
    public dsmDate expDateUpperBound;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string descr;
}

/// <summary>
/// objState is one byte, so a single pad byte follows it and pitDate's ushort year lands on an even
/// offset, in both 32- and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryBackupData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsVoidPtr->dsFar*
    public System.IntPtr objName;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string owner;

    /// dsUint8_t->unsigned char
    public byte objState;

    /// dsmDate
    public dsmDate pitDate;
}

/// <summary>
/// A null fsName is sent as a null pointer. Because the field is pointer-sized, the struct's size
/// differs between 32- and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryFSData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string fsName;
}

/// <summary>
/// In a 64-bit process, stVersion is padded to 8, mcName fills 8–15 and mcDetail 16–19, and the
/// struct rounds up to 24 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryMCData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string mcName;

    /// dsmBool_t->int
    public dsmBool_t mcDetail;
}

/// <summary>
/// The name, descr and objInfo buffers are inline. objId and sizeEstimate read straight into long
/// through dsStruct64_t's implicit conversion. restoreOrderExt adds 20 opaque bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryRespArchiveData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsmObjName
    public S_dsmObjName objName;

    /// dsUint32_t->unsigned int
    public uint copyGroup;

    /// char[DSM_MAX_MC_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string mcName;

    /// char[DSM_MAX_OWNER_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string owner;

    /// dsStruct64_t
    public dsStruct64_t objId;

    /// dsStruct64_t
    public dsStruct64_t reserved;

    /// dsUint8_t->unsigned char
    public byte mediaClass;

    /// dsmDate
    public dsmDate insDate;

    /// dsmDate
    public dsmDate expDate;

    /// char[DSM_MAX_DESCR_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string descr;

    /// dsUint16_t->unsigned short
    public ushort objInfolen;

    /// char[DSM_MAX_OBJINFO_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string objInfo;

    /// dsUint160_t
    public dsUint160_t restoreOrderExt;

    /// dsStruct64_t
    public dsStruct64_t sizeEstimate;

    /// dsUint8_t->unsigned char
    public byte compressType;

    /// dsUint8_t->unsigned char
    public byte retentionInitiated;

    /// dsUint8_t->unsigned char
    public byte objHeld;

    /// dsUint8_t->unsigned char
    public byte encryptionType;
}

/// <summary>
/// Matches S_qryRespArchiveData through mediaClass, then adds an objState byte before the dates.
/// reserved4 is pointer-sized, so encryptionType's offset and the struct's size differ between 32-
/// and 64-bit processes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryRespBackupData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsmObjName
    public S_dsmObjName objName;

    /// dsUint32_t->unsigned int
    public uint copyGroup;

    /// char[DSM_MAX_MC_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string mcName;

    /// char[DSM_MAX_OWNER_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 65)]
    public string owner;

    /// dsStruct64_t
    public dsStruct64_t objId;

    /// dsStruct64_t
    public dsStruct64_t reserved;

    /// dsUint8_t->unsigned char
    public byte mediaClass;

    /// dsUint8_t->unsigned char
    public byte objState;

    /// dsmDate
    public dsmDate insDate;

    /// dsmDate
    public dsmDate expDate;

    /// dsUint16_t->unsigned short
    public ushort objInfolen;

    /// char[DSM_MAX_OBJINFO_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string objInfo;

    /// dsUint160_t
    public dsUint160_t restoreOrderExt;

    /// dsStruct64_t
    public dsStruct64_t sizeEstimate;

    /// dsStruct64_t
    public dsStruct64_t baseObjId;

    /// dsUint16_t->unsigned short
    public ushort baseObjInfolen;

    /// char[DSM_MAX_OBJINFO_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 255)]
    public string baseObjInfo;

    /// dsUint160_t
    public dsUint160_t baseRestoreOrder;

    /// dsUint32_t->unsigned int
    public uint fsID;

    /// dsUint8_t->unsigned char
    public byte compressType;

    /// dsmBool_t->int
    public dsmBool_t isGroupLeader;

    /// dsmBool_t->int
    public dsmBool_t isOpenGroup;

    /// dsUint8_t->unsigned char
    public byte reserved1;

    /// dsmBool_t->int
    public dsmBool_t reserved2;

    /// dsUint16_t->unsigned short
    public ushort reserved3;

    /// dsVoidPtr->dsFar*
    public System.IntPtr reserved4;

    /// dsUint8_t->unsigned char
    public byte encryptionType;
}

/// <summary>
/// fsName and fsType are inline buffers here (1025 and 33 chars), unlike the pointer strings in
/// S_regFSData and S_dsmFSUpd.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryRespFSData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// char[DSM_MAX_FSNAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1025)]
    public string fsName;

    /// char[DSM_MAX_FSTYPE_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
    public string fsType;

    /// dsStruct64_t
    public dsStruct64_t occupancy;

    /// dsStruct64_t
    public dsStruct64_t capacity;

    /// dsmFSAttr
    public dsmFSAttr fsAttr;

    /// dsmDate
    public dsmDate backStartDate;

    /// dsmDate
    public dsmDate backCompleteDate;

    /// dsmDate
    public dsmDate reserved1;
}

/// <summary>
/// The 31- and 256-char buffers cap the name at 30 characters and the description at 255.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryRespMCData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// char[DSM_MAX_MC_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string mcName;

    /// char[DSM_MAX_MCDESC_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string mcDesc;
}

/// <summary>
/// Adds the archive and backup copy-group detail structs, embedded by value, to the three fields of
/// S_qryRespMCData.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_qryRespMCDetailData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// char[DSM_MAX_MC_NAME_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 31)]
    public string mcName;

    /// char[DSM_MAX_MCDESC_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string mcDesc;

    /// dsmArchDetail_t
    public S_archDetailCG archDet;

    /// dsmBackupDetail_t
    public S_backupDetailCG backupDet;
}

/// <summary>
/// Holds the fields of S_dsmFSUpd with an fsName pointer added. occupancy and capacity accept longs
/// directly; for example, 10737418240 becomes hi 2, lo 2147483648.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_regFSData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string fsName;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string fsType;

    /// dsStruct64_t
    public dsStruct64_t occupancy;

    /// dsStruct64_t
    public dsStruct64_t capacity;

    /// dsmFSAttr
    public dsmFSAttr fsAttr;
}

/// <summary>
/// Holds only a version and a description pointer; a null descr is sent as a null pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct S_sndArchiveData
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string descr;
}

/// <summary>
/// One of the overlapping views in dsmDelInfo. The id is a word pair, so id 5 is hi 0, lo 5.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct delArch
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsStruct64_t
    public dsStruct64_t objId;
}

/// <summary>
/// objNameP is a raw pointer, so the name struct it refers to must stay in unmanaged memory until
/// the native call returns.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct delBack
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsVoidPtr->dsFar*
    public System.IntPtr objNameP;

    /// dsUint32_t->unsigned int
    public uint copyGroup;
}

/// <summary>
/// Laid out like delArch, a ushort version and then an id at offset 4, 12 bytes in all, so inside
/// dsmDelInfo the two cover identical bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct delBackID
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsStruct64_t
    public dsStruct64_t objId;
}

/// <summary>
/// Unsigned 64-bit value held as two 32-bit words, hi first; object ids and sizes use it.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsStruct64_t
{
    /// <summary>
    /// hi precedes lo in memory, whatever the byte order within each word.
    /// </summary>
    public uint hi;
    public uint lo;

    /// <summary>
    /// Splits a long with truncating casts, so hi gets the top 32 bits and lo the bottom 32. For
    /// example, 0x100000005 gives hi 1, lo 5; in an unchecked context, -1 gives both words
    /// 0xFFFFFFFF.
    /// </summary>
    public static implicit operator dsStruct64_t(long value) => new dsStruct64_t { hi = (uint)(value >> 32), lo = (uint)value };

    /// <summary>
    /// lo is zero-extended before the OR, so it cannot disturb the high bits. Since hi's top bit
    /// becomes the sign, both words at 0xFFFFFFFF give back -1 and a round trip from long is exact.
    /// </summary>
    public static implicit operator long(dsStruct64_t value) => ((long)value.hi << 32) | value.lo;
}

/// <summary>
/// Twenty bytes with 4-byte alignment and no conversion operators; where it is embedded, padding
/// may come before it.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsUint160_t
{
    public uint top;
    public uint hi_hi;
    public uint hi_lo;
    public uint lo_hi;
    public uint lo_lo;
}

/// <summary>
/// Three ushorts, 6 bytes, with no stVersion field.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmApiVersion
{
    public ushort version;
    public ushort release;
    public ushort level;
}

[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmApiVersionEx
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint16_t->unsigned short
    public ushort version;

    /// dsUint16_t->unsigned short
    public ushort release;

    /// dsUint16_t->unsigned short
    public ushort level;

    /// dsUint16_t->unsigned short
    public ushort subLevel;

    /// <summary>
    /// Five ushorts fill 10 bytes, so two pad bytes put this 4-byte bool at offset 12, and the
    /// struct is 16 bytes.
    /// </summary>
    public dsmBool_t unicode;
}

/// <summary>
/// int-backed to match a 4-byte native boolean. Only 0 and 1 are named; any other value read back
/// matches neither member.
/// </summary>
public enum dsmBool_t : int
{
    /// dsmBool_t->int
    dsmFalse = 0,

    /// dsmBool_t->int
    dsmTrue = 1,
}

/// <summary>
/// The ushort year gives the struct 2-byte alignment, so its seven bytes of fields occupy 8 bytes
/// when embedded.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmDate
{
    /// dsUint16_t->unsigned short
    public ushort year;

    /// dsUint8_t->unsigned char
    public byte month;

    /// dsUint8_t->unsigned char
    public byte day;

    /// dsUint8_t->unsigned char
    public byte hour;

    /// dsUint8_t->unsigned char
    public byte minute;

    /// dsUint8_t->unsigned char
    public byte second;
}

/// <summary>
/// Explicit layout puts all three members at offset 0, so writing one overwrites the others' bytes
/// and the struct holds one kind at a time. Its size is that of delBack, the largest member, which
/// is 24 bytes in a 64-bit process.
/// </summary>
[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)]
public struct dsmDelInfo
{
    /// delBack
    [FieldOffset(0)]
    public delBack backInfo;

    /// delArch
    [FieldOffset(0)]
    public delArch archInfo;

    /// delBackID
    [FieldOffset(0)]
    public delBackID backIDInfo;
}

/// <summary>
/// The explicit values 0–2 stay fixed even if the members are reordered.
/// </summary>
public enum dsmDelType : int
{
    /// dtArchive -> 0
    dtArchive = 0,
    /// dtBackup -> 1
    dtBackup = 1,
    /// dtBackupID -> 2
    dtBackupID = 2,
}

/// <summary>
/// The 500-char inline buffer caps fsInfo at 499 characters, and one pad byte after driveLetter
/// aligns fsInfoLength.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmDosFSAttrib
{
    /// dsUint8_t->unsigned char
    public byte driveLetter;

    /// dsUint16_t->unsigned short
    public ushort fsInfoLength;

    /// char[DSM_MAX_FSINFO_LENGTH+1]
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 500)]
    public string fsInfo;
}

/// <summary>
/// dsmHandle is a plain uint, not a pointer, so the struct is 8 bytes in any process.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndGetDataExIn_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint dsmHandle;
}

/// <summary>
/// reason sits at offset 2, and dsStruct64_t's 4-byte alignment puts the byte total at offset 4,
/// giving 12 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndGetDataExOut_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint16_t->unsigned short
    public ushort reason;

    /// dsStruct64_t
    public dsStruct64_t totalLFBytesRecv;
}

/// <summary>
/// Has the same 8-byte layout as dsmEndGetDataExIn_t.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndSendObjExIn_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint dsmHandle;
}

/// <summary>
/// The byte totals arrive as word pairs and read as long through the implicit conversion; for
/// example, hi 0, lo 1048576 is 1048576.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndSendObjExOut_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsStruct64_t
    public dsStruct64_t totalBytesSent;

    /// dsmBool_t->int
    public dsmBool_t objCompressed;

    /// dsStruct64_t
    public dsStruct64_t totalCompressSize;

    /// dsStruct64_t
    public dsStruct64_t totalLFBytesSent;

    /// dsUint8_t->unsigned char
    public byte encryptionType;
}

/// <summary>
/// vote sits at offset 8, so 9 bytes of fields round up to 12.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndTxnExIn_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint dsmHandle;

    /// dsUint8_t->unsigned char
    public byte vote;
}

/// <summary>
/// reserved1 sits at 12 and reserved2 at 14, with one pad byte between them, for 16 bytes in all.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmEndTxnExOut_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint16_t->unsigned short
    public ushort reason;

    /// dsStruct64_t
    public dsStruct64_t groupLeaderObjId;

    /// dsUint8_t->unsigned char
    public byte reserved1;

    /// dsUint16_t->unsigned short
    public ushort reserved2;
}

/// <summary>
/// The explicit values 0–2 fix the int sent as the event type.
/// </summary>
public enum dsmEventType_t : int
{
    /// eventRetentionActivate -> 0
    eventRetentionActivate = 0,
    /// eventHoldObj -> 1
    eventHoldObj = 1,
    /// eventReleaseObj -> 2
    eventReleaseObj = 2,
}

/// <summary>
/// The three members overlap at offset 0. The first two share one type, so they are two names for
/// the same bytes, and writing dosFSAttr overwrites both.
/// </summary>
[StructLayout(LayoutKind.Explicit, CharSet = CharSet.Ansi)]
public struct dsmFSAttr
{
    /// dsmUnixFSAttrib
    [FieldOffset(0)]
    public dsmUnixFSAttrib netwareFSAttr;

    /// dsmUnixFSAttrib
    [FieldOffset(0)]
    public dsmUnixFSAttrib unixFSAttr;

    /// dsmDosFSAttrib
    [FieldOffset(0)]
    public dsmDosFSAttrib dosFSAttr;
}

/// <summary>
/// objId and partialObjData are raw pointers to arrays, so the caller must lay those arrays out in
/// unmanaged or pinned memory that lives until the call returns; dsStruct64_t entries take 8 bytes
/// each.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmGetList
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint numObjId;

    /// dsVoidPtr->dsmObjId[]
    public System.IntPtr objId;

    /// dsVoidPtr->dsmPartialObjData[]*
    public System.IntPtr partialObjData;
}

/// <summary>
/// The implicit values make gtBackup 0 and gtArchive 1.
/// </summary>
public enum dsmGetType : int //dsmGetType_t
{
    gtBackup,
    gtArchive
}

/// <summary>
/// The three selector bytes sit at 8–10, and one pad byte puts leaderObjId at 12. memberObjList is
/// embedded by value, so its pointers are carried inline.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmGroupHandlerIn_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;

    /// dsUint32_t->unsigned int
    public uint dsmHandle;

    /// dsUint8_t->unsigned char
    public byte groupType;

    /// dsUint8_t->unsigned char
    public byte actionType;

    /// dsUint8_t->unsigned char
    public byte memberType;

    /// dsStruct64_t
    public dsStruct64_t leaderObjId;

    /// dsFarString->dsChar_t*
    [MarshalAs(UnmanagedType.LPStr)]
    public string uniqueGroupTagP;

    /// dsVoidPtr->dsmObjName[]
    public System.IntPtr objNameP;

    /// dsmGetList
    public dsmGetList memberObjList;
}

/// <summary>
/// Holds only a version: 2 bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 8)]
public struct dsmGroupHandlerOut_t
{
    /// dsUint16_t->unsigned short
    public ushort stVersion;
}
