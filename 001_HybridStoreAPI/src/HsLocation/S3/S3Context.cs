/*
 * S3 object lock modes and checksum algorithms; in both enums None is zero, the default value.
 */
using HybridStore.API.Config;
using System.Security.Cryptography;

namespace HybridStore.API.HsLocation.S3
{
    public enum S3ObjectLockMode
    {
        None = 0,
        Governance = 1,
        Compliance = 2
    }

    public enum S3ChecksumAlgorithm
    {
        None = 0,
        CRC32 = 1,
        CRC32C = 2,
        SHA1 = 3,
        SHA256 = 4,
    }
}
