/*
 * Defines string constants naming six kinds of storage location, including file paths, zero-byte
 * storage and two S3-style stores, each paired with the same name in all-lowercase letters.
 */
namespace HybridStore.API.HsLocation
{
    public class PredefinedLocation
    {
        public const string FilePathLocation = "FilePathLocation";
        public const string ZeroByteLocation = "ZeroByteLocation";
        public const string CenteraLocation = "CenteraLocation";
        public const string TivoliLocation = "TivoliLocation";
        public const string AmazonS3Location = "AmazonS3Location";
        public const string EmcS3Location = "EmcS3Location";

        public const string FilePathLocationLower = "filepathlocation";
        public const string ZeroByteLocationLower = "zerobytelocation";
        public const string CenteraLocationLower = "centeralocation";
        public const string TivoliLocationLower = "tivolilocation";
        public const string AmazonS3LocationLower = "amazons3location";
        public const string EmcS3LocationLower = "emcs3location";
    }
}
