/*
 * Serves as a read-only storage location that holds only empty files: reads return an empty,
 * non-writable memory stream, and writes or deletes throw LocationReadOnly. Each read and each
 * verification compares the given checksum against one fixed string and reports CheckSumError for
 * any other value. No state is kept, so Init and Dispose do nothing and calls may come in any
 * order.
 */
using HybridStore.API;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace HybridStore.Server.HsLocation
{
   internal class ZeroByteLocation : IHybridStoreLocation
   {
      #region IHybridStoreLocation Members
      public void Init(string name, byte[] config, CommonSettings settings)
      {}

      public string WriteFile(Stream data, string suggestedId, string checkSum, long size, DateTime retentionDate)
      {
         throw new HybridStoreException(HybridStoreStatus.LocationReadOnly, "The zero-byte-location is readonly");
      }

      public Stream ReadFile(string fileId, string checkSum)
      {
         // The comparison is exact and case-sensitive, so null or a lowercase form of the same
         // string is rejected.
         if (checkSum != "D41D8CD98F00B204E9800998ECF8427E")
            throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The zero-byte-location can only contain zero-byte files");

         return new MemoryStream(new byte[0], false);
      }

      public Stream ReadFileRange(string fileId, string checksum, long position, long length)
      {
         // Unlike ReadFile, a null checksum skips this check here.
         if (checksum != null && checksum != "D41D8CD98F00B204E9800998ECF8427E")
            throw new HybridStoreException(HybridStoreStatus.CheckSumError, "The zero-byte-location can only contain zero-byte files");

         if (position < 0)
            throw new HybridStoreException(HybridStoreStatus.ArgumentError, "The position for reading must not be negative.");

         // The length is never examined, so any non-negative position gives an empty stream; for
         // example, position 10 and length 5 still return zero bytes.
         return new MemoryStream(new byte[0], false);
      }

      public List<HsFileVerification> VerifyFile(string fileId, string checkSum)
      {
         // Always returns a list of exactly one entry with counter 0 and an empty path; a mismatch
         // is reported in the entry rather than thrown.
         HsFileVerification file = new HsFileVerification();
         file.LocationCounter = 0;
         file.FullPath = "";
         if (checkSum != "D41D8CD98F00B204E9800998ECF8427E")
         {
            file.StatusCode = HybridStoreStatus.CheckSumError;
            file.ErrorMessage = "The zero-byte-location can only contain zero-byte files";
         }
         else
         {
            file.StatusCode = HybridStoreStatus.Success;
            file.ErrorMessage = null;
         }
         return new List<HsFileVerification>(new HsFileVerification[] { file });
      }

      public bool DeleteFile(string fileId)
      {
         throw new HybridStoreException(HybridStoreStatus.LocationReadOnly, "The zero-byte-location is readonly");
      }

      /// <summary>
      /// Änderung der Aufbewahrungsfrist
      /// </summary>
      /// <param name="newId">Anpassung der ID falls Aufbewahrungsfrist in ID gespeichert wird</param>
      public bool ChangeRetentionTime(string fileId, DateTime newRetDate, out string newId)
      {
         // Nothing is changed: the result is always false with no new id.
         newId = null;
         return false;
      }

      public bool SupportRetentionTime
      {
         get { return true; }
      }

      public bool SupportRetentionTimeChange
      {
         get { return true; }
      }

      public bool SupportRangeRead
      {
         get { return true; }
      }

      public bool ReadOnly
      {
         get { return true; }
         // The setters discard the value, so the location stays read-only and its name stays
         // fixed.
         set {}
      }

      public string Name
      {
         get { return "ZeroByteLocation"; }
         set {}
      }

      public void Dispose()
      {}
      #endregion
   }
}
