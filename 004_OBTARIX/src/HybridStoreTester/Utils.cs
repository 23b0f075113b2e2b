using System;
using System.Collections.Generic;
using System.Linq;

namespace HybridStoreTester
{
    /// <summary>
    /// Report helpers of the Full Verify job. The name hides HybridStore.API.Utils inside the
    /// tester, which therefore calls that class fully qualified.
    /// </summary>
    static class Utils
    {
        /// <summary>
        /// The check result of each storage location as indented JSON.
        /// </summary>
        public static string ToJSONFromWcf(OBTARIX.HsVerificationResponse response)
        {
            return JsonHelper.FormatJson(HybridStore.API.Utils.ToJSON(response.FileVerify));
        }

        public static string ToJSONFromGrpc(HybridStore.API.gRPC.HsVerificationResponse response)
        {
            return JsonHelper.FormatJson(HybridStore.API.Utils.ToJSON(response.FileVerify));
        }

        /// <summary>
        /// "SUCCESS" when every location reports Success or SuccessNoWork, otherwise "ERROR".
        /// </summary>
        public static string GetStatus(OBTARIX.HsVerificationResponse response)
        {
            return GetStatus(response.FileVerify?.Select(v => v.StatusCode.ToString()));
        }

        public static string GetStatus(HybridStore.API.gRPC.HsVerificationResponse response)
        {
            return GetStatus(response.FileVerify?.Select(v => v.StatusCode.ToString()));
        }

        static string GetStatus(IEnumerable<string> states)
        {
            bool ok = (states ?? Enumerable.Empty<string>()).All(s => s == "Success" || s == "SuccessNoWork");
            return ok ? "SUCCESS" : "ERROR";
        }
    }
}
