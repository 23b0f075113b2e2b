/*
 * Extension methods turn gRPC-side values into the OBTARIX client types. ToHybridStoreFault
 * rebuilds a fault object from an RpcException's trailer metadata, and the two ToWcf overloads map
 * operation and status enum values member by member. When input is not recognised, each conversion
 * falls back to an unknown value instead of throwing, so callers get a usable fault or enum for
 * any server reply. Only a null exception throws.
 */
using System;
using System.Linq;
using System.Text;

namespace HybridStoreTester
{
    // Convert the Grpc API objects to client objects

    // Grpc contains a few generic classes that are also in the client object and therefore need converting
    // - HybridStoreOperation
    // - HybridStoreStatus

    // To mimic the Wcf API's we are also converting fault messages from Grpc trailers to Wfc fault messages

    static class ConversionExtension
    {
        /// <summary>
        /// Reads the error code, operation and message from trailers under fixed keys. Each missing
        /// or unparsable piece gets its own fallback, so a partial set of trailers still yields a
        /// complete fault.
        /// </summary>
        public static OBTARIX.HybridStoreFault ToHybridStoreFault(this Grpc.Core.RpcException rpcException)
        {
            if (rpcException is null) 
                throw new ArgumentNullException(nameof(rpcException));

            // A null Trailers collection and an absent key both end in an empty string, which the
            // TryParse calls below reject.
            string codeStr = rpcException.Trailers?.GetValue("HsErrorCode") ?? String.Empty;
            string opStr = rpcException.Trailers?.GetValue("HsOperation") ?? String.Empty;

            // The message is read as binary metadata, marked by the -bin key suffix, so arbitrary
            // text can be carried as raw bytes and decoded as UTF-8 below.
            byte[] bytes = rpcException.Trailers?.GetValueBytes("HsErrorMessage-bin") ?? Array.Empty<byte>();
            // An empty or missing byte array falls back to the exception's own Message instead.
            string message = bytes.Length > 0? Encoding.UTF8.GetString(bytes): rpcException.Message;

            // Enum.TryParse matches member names case-sensitively and also accepts numeric
            // strings. For example, "FileNotFound" yields FileNotFound, while "foo" fails and
            // becomes UnknownError.
            var ok = Enum.TryParse(codeStr, out OBTARIX.HybridStoreStatus code);
            if (!ok)
                code = OBTARIX.HybridStoreStatus.UnknownError;

            // The operation follows the same scheme: a value that does not parse maps to unknown.
            ok = Enum.TryParse(opStr, out OBTARIX.HybridStoreOperation op);
            if (!ok)
                op = OBTARIX.HybridStoreOperation.unknown;

            return new OBTARIX.HybridStoreFault
            {
                ErrorCode = code,
                Operation = op,
                ErrorMessage = message
            };
        }

        /// <summary>
        /// Maps name for name between the two enums instead of casting, so the result does not
        /// depend on both enums sharing numeric values.
        /// </summary>
        public static OBTARIX.HybridStoreOperation ToWcf( this HybridStore.API.HybridStoreOperation operation)
        {
            switch (operation)
            { 
                case HybridStore.API.HybridStoreOperation.unknown: return OBTARIX.HybridStoreOperation.unknown;
                case HybridStore.API.HybridStoreOperation.writeFile: return OBTARIX.HybridStoreOperation.writeFile;
                case HybridStore.API.HybridStoreOperation.readFile: return OBTARIX.HybridStoreOperation.readFile;
                case HybridStore.API.HybridStoreOperation.delete: return OBTARIX.HybridStoreOperation.delete;
                case HybridStore.API.HybridStoreOperation.extendRetention: return OBTARIX.HybridStoreOperation.extendRetention;
                case HybridStore.API.HybridStoreOperation.duplicate: return OBTARIX.HybridStoreOperation.duplicate;
                case HybridStore.API.HybridStoreOperation.readConfig: return OBTARIX.HybridStoreOperation.readConfig;
                case HybridStore.API.HybridStoreOperation.admin: return OBTARIX.HybridStoreOperation.admin;
            }
            // Any value not listed above, such as a number outside the gRPC enum's members, ends
            // up here as unknown.
            return OBTARIX.HybridStoreOperation.unknown;
        }

        /// <summary>
        /// Uses the same name-for-name mapping for status codes, covering 22 members.
        /// </summary>
        public static OBTARIX.HybridStoreStatus ToWcf(this HybridStore.API.HybridStoreStatus status)
        {
            switch (status)
            {
                case HybridStore.API.HybridStoreStatus.NotSet: return OBTARIX.HybridStoreStatus.NotSet;
                case HybridStore.API.HybridStoreStatus.Success: return OBTARIX.HybridStoreStatus.Success;
                case HybridStore.API.HybridStoreStatus.SuccessNoWork: return OBTARIX.HybridStoreStatus.SuccessNoWork;
                case HybridStore.API.HybridStoreStatus.FirstError: return OBTARIX.HybridStoreStatus.FirstError;
                case HybridStore.API.HybridStoreStatus.UnknownError: return OBTARIX.HybridStoreStatus.UnknownError;
                case HybridStore.API.HybridStoreStatus.FileIsProtected: return OBTARIX.HybridStoreStatus.FileIsProtected;
                case HybridStore.API.HybridStoreStatus.FileNotFound: return OBTARIX.HybridStoreStatus.FileNotFound;
                case HybridStore.API.HybridStoreStatus.UnknownTenantOrUser: return OBTARIX.HybridStoreStatus.UnknownTenantOrUser;
                case HybridStore.API.HybridStoreStatus.NotAllowed: return OBTARIX.HybridStoreStatus.NotAllowed;
                case HybridStore.API.HybridStoreStatus.UnknownScheme: return OBTARIX.HybridStoreStatus.UnknownScheme;
                case HybridStore.API.HybridStoreStatus.UnknownLocation: return OBTARIX.HybridStoreStatus.UnknownLocation;
                case HybridStore.API.HybridStoreStatus.CheckSumError: return OBTARIX.HybridStoreStatus.CheckSumError;
                case HybridStore.API.HybridStoreStatus.NotSupported: return OBTARIX.HybridStoreStatus.NotSupported;
                case HybridStore.API.HybridStoreStatus.NotRunning: return OBTARIX.HybridStoreStatus.NotRunning;
                case HybridStore.API.HybridStoreStatus.FileInOnlyStore: return OBTARIX.HybridStoreStatus.FileInOnlyStore;
                case HybridStore.API.HybridStoreStatus.LocationReadOnly: return OBTARIX.HybridStoreStatus.LocationReadOnly;
                case HybridStore.API.HybridStoreStatus.ArgumentError: return OBTARIX.HybridStoreStatus.ArgumentError;
                case HybridStore.API.HybridStoreStatus.UnknownJob: return OBTARIX.HybridStoreStatus.UnknownJob;
                case HybridStore.API.HybridStoreStatus.ConfigIntegrityError: return OBTARIX.HybridStoreStatus.ConfigIntegrityError;
                case HybridStore.API.HybridStoreStatus.ConfigDbPasswordError: return OBTARIX.HybridStoreStatus.ConfigDbPasswordError;
                case HybridStore.API.HybridStoreStatus.ConfigInvalidError: return OBTARIX.HybridStoreStatus.ConfigInvalidError;
                case HybridStore.API.HybridStoreStatus.InternalProgramError: return OBTARIX.HybridStoreStatus.InternalProgramError;

            }
            // Unlisted statuses map to UnknownError rather than NotSet, so an unrecognised server
            // code reads as a failure.
            return OBTARIX.HybridStoreStatus.UnknownError;
        }


    }
}
