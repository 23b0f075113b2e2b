using HybridStore.API;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace HybridStore.Server.HsLocation;
/// <summary>
/// A storage location that holds retained files, addressed by an ID it returns from WriteFile. A
/// write may store the file under an ID other than the suggested one, and a retention change may
/// move it to a new ID.
/// </summary>
public interface IHybridStoreLocation : IDisposable
{
    /// <summary>
    /// Inicialize HybridStore Locations
    /// </summary>
    /// <param name="config">Configuration (JSON string as bytes)</param>
    /// <param name="name">HS Name</param>
    /// <param name="setting">Common settings</param>
    void Init(string name, byte[] config, CommonSettings setting);
    
    /// <summary>
    /// Write new file to HybridStore
    /// </summary>
    /// <param name="data">File to write</param>
    /// <param name="suggestedId">Suggested ID. If not use, write NULL or ""</param>
    /// <param name="checkSum">CheckSum of file</param>
    /// <param name="size">File size</param>
    /// <param name="retentionDate">Retention date (Must be UTC)</param>
    /// <returns>Used ID</returns>
    string WriteFile(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate);

    /// <summary>
    /// Read file from HybridStore
    /// </summary>
    /// <param name="fileId">File ID</param>
    /// <param name="checkSum">Desired checkSum (if is provided must be same with the same value in DB)</param>
    Stream ReadFile(string fileId, string checkSum);

    /// <summary>
    /// Delete file from HybridStore
    /// </summary>
    bool DeleteFile(string fileId);

    /// <summary>
    /// Is locations support Retention Times?
    /// </summary>
    bool SupportRetentionTime { get; }

    /// <summary>
    /// Is location support Retention Time change?
    /// </summary>
    bool SupportRetentionTimeChange { get; }

    /// <summary>
    /// Is HybridStore read only?
    /// </summary>
    bool ReadOnly { get; set; }

    /// <summary>
    /// This location name
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Verify file on HybridStore
    /// </summary>
    /// <param name="fileId">File id</param>
    /// <param name="checkSum">Checksum of file. If not already stored in DB, set null or empty</param>
    List<HsFileVerification> VerifyFile(string fileId, string checkSum);

    /// <summary>
    /// Read Range data from HybridStore
    /// </summary>
    Stream ReadFileRange(string fileId, string checksum, long position, long length);

    /// <summary>
    /// Is location support read range?
    /// </summary>
    bool SupportRangeRead { get; }

    /// <summary>
    /// Change retention date
    /// </summary>
    bool ChangeRetentionTime(string fileId, DateTime newRetDate, out string newId);
}
