/*
 * Wraps one handle of the TSM client API, and every call after Open passes the handle that Open
 * gets from dsmInitEx, so Open must succeed first. Archive, Delete and RetentionEvent each run
 * inside one transaction that EndTxn closes with a commit vote. FindArchive and Retrieve run the
 * API's query and get-data sequences, and each sequence is closed by its end call. Every return
 * code goes through Check, which sets IsDirty and throws with the API's own message text. Archive
 * gives the caller a SendStream, so the bytes that writeData writes pass straight into
 * dsmSendData.
 */
using HybridStore.API;
using HybridStore.API.HsLocation;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace HybridStore.TSM
{
    /// <summary>
    /// One session with the TSM server through the client API library (tsmapi64): archives objects
    /// into the location's file space, finds, retrieves and deletes them and sends retention
    /// events. A call that fails marks the session dirty, so the pool drops it instead of reusing it.
    /// </summary>
    public class TsmConnection : IDisposable
    {
        private const string ApiLibrary = "tsmapi64";
        private const byte DSM_VOTE_COMMIT = 1;
        private const byte DSM_OBJ_FILE = 1;
        /// <summary>
        /// Retrieve reads the object in blocks of at most this many bytes (256 KiB) for each
        /// dsmGetObj or dsmGetData call.
        /// </summary>
        private const int BufferSize = 256 * 1024;

        private readonly TsmLocationSettings settings;
        /// <summary>
        /// Set by dsmInitEx in Open and passed to every later API call; it stays zero before Open.
        /// </summary>
        private uint handle;

        public TsmConnection(TsmLocationSettings settings)
        {
            this.settings = settings;
            // Surrounding slashes are trimmed, so "/a/b/" gives "/a/b", and a null directory gives
            // just "/".
            FileSpace = "/" + settings.FileSpaceDirectory?.Trim('/');
        }

        /// <summary>
        /// The file space that holds the location's objects ("/" + FileSpaceDirectory).
        /// </summary>
        public string FileSpace { get; }

        public bool IsOpen { get; set; }

        /// <summary>
        /// Only ever set to true, so once a call has failed the connection stays dirty for the rest
        /// of its life.
        /// </summary>
        public bool IsDirty { get; private set; }

        public void Open()
        {
            // The stVersion fields tell the API which version of each struct it is being given.
            var env = new S_envSetUp { stVersion = 4, dsmiDir = settings.DsmiDir, dsmiConfig = settings.DsmiConfig, dsmiLog = settings.DsmiLog, logName = settings.LogName };
            // dsmTrue asks the API for multithreaded mode; this set-up runs before dsmInitEx.
            Check(dsmSetUp(dsmBool_t.dsmTrue, ref env), nameof(dsmSetUp));

            // An empty user name (or "NotUsed") means the node needs no credential.
            bool withUser = !string.IsNullOrEmpty(settings.UserName) && settings.UserName != "NotUsed";
            // The using disposes the marshalled version only when Open returns, so the address
            // stored in initIn stays valid through dsmInitEx.
            using var apiVersion = new MarshalObjectPtr<dsmApiVersionEx>(new dsmApiVersionEx { stVersion = 2, version = 8, release = 1 });
            var initIn = new dsmInitExIn_t
            {
                stVersion = 5,
                apiVersionExP = apiVersion.GetAddress(),
                clientNodeNameP = settings.ClientNodeName,
                userNameP = withUser ? settings.UserName : null,
                clientPasswordP = withUser ? settings.UserPassDecrypted : null,
                applicationTypeP = "HybridStore",
                configfile = settings.DsmiConfig,
                options = settings.Options,
                dirDelimiter = (byte)'/',
            };
            var initOut = new dsmInitExOut_t { stVersion = 3 };
            // If dsmInitEx fails, Check throws before IsOpen is set, so a later Close will not
            // call dsmTerminate.
            Check(dsmInitEx(out handle, ref initIn, ref initOut), nameof(dsmInitEx));
            IsOpen = true;

            var fsData = new S_regFSData { stVersion = 1, fsName = FileSpace, fsType = "HybridStore" };
            short rc = dsmRegisterFS(handle, ref fsData);
            try
            {
                // A file space that is already registered counts as success, so every later Open
                // of the same location goes through.
                Check(rc == TsmRc.DSM_RC_FS_ALREADY_REGED ? (short)TsmRc.DSM_RC_OK : rc, nameof(dsmRegisterFS));
            }
            catch
            {
                // A connection whose Open fails is dropped without Close (TsmConnectionPool), so the session ends here.
                Close();
                // Check has already marked the connection dirty before this rethrow.
                throw;
            }
        }

        /// <summary>
        /// Archives the object hl/ll under the management class; writeData writes its content into
        /// the stream it is given. Returns the id the server gave the object.
        /// </summary>
        public dsStruct64_t Archive(string hl, string ll, string managementClass, long sizeEstimate, Action<Stream> writeData)
        {
            var objName = ObjectName(hl, ll);
            try
            {
                // The archive steps run in this order inside one transaction: begin, bind the
                // management class, start the object, send its data, end the object, commit.
                Check(dsmBeginTxn(handle), nameof(dsmBeginTxn));
                var bindKey = new mcBindKey { stVersion = 1 };
                Check(dsmBindMC(handle, ref objName, dsmSendType.stArchive, ref bindKey), nameof(dsmBindMC));
                var archiveData = new S_sndArchiveData { stVersion = 1 };
                var attr = new ObjAttr { stVersion = 4, sizeEstimate = sizeEstimate, mcNameP = managementClass };
                // No data block is passed here (IntPtr.Zero); all of the content goes through
                // dsmSendData via the SendStream.
                Check(dsmSendObj(handle, dsmSendType.stArchive, ref archiveData, ref objName, ref attr, IntPtr.Zero), nameof(dsmSendObj));
                // An exception from writeData skips dsmEndSendObjEx and EndTxn, and the catch
                // below marks the session dirty.
                writeData(new SendStream(this));
                var endIn = new dsmEndSendObjExIn_t { stVersion = 1, dsmHandle = handle };
                var endOut = new dsmEndSendObjExOut_t { stVersion = 3 };
                Check(dsmEndSendObjEx(ref endIn, ref endOut), nameof(dsmEndSendObjEx));
                EndTxn();
            }
            catch
            {
                // This also covers exceptions that did not come through Check, such as those
                // thrown by writeData itself.
                IsDirty = true;
                throw;
            }

            // The id is looked up with a fresh query after the commit, where FindArchive's largest
            // objId for this name is taken as the copy just sent; no match throws UnknownError.
            return FindArchive(hl, ll)?.objId ?? throw new HybridStoreException(HybridStoreStatus.UnknownError, $"The archived object '{FileSpace}{hl}{ll}' was not found on the TSM server!");
        }

        /// <summary>
        /// Finds the newest archive copy named hl/ll in the file space; null if there is none.
        /// </summary>
        public S_qryRespArchiveData? FindArchive(string hl, string ll)
        {
            using var objName = new MarshalObjectPtr<S_dsmObjName>(ObjectName(hl, ll));
            var query = new S_qryArchiveData
            {
                stVersion = 1,
                objName = objName.GetAddress(),
                insDateUpperBound = new dsmDate { year = 0xFFFF },
                expDateUpperBound = new dsmDate { year = 0xFFFF },
                descr = "*",
            };
            Check(dsmBeginQuery(handle, dsmQueryType.qtArchive, ref query), nameof(dsmBeginQuery));

            S_qryRespArchiveData? found = null;
            using var response = new MarshalObjectPtr<S_qryRespArchiveData>(new S_qryRespArchiveData { stVersion = 6 });
            // Every dsmGetNextQObj writes its result into the same memory of response, so each hit
            // is copied out with GetObj before the next call.
            var block = new DataBlk { stVersion = 1, bufferLen = (uint)Marshal.SizeOf<S_qryRespArchiveData>(), bufferPtr = response.GetAddress() };
            short rc;
            // MORE_DATA means one more response was written; the loop ends on FINISHED or on an
            // error code.
            while ((rc = dsmGetNextQObj(handle, ref block)) == TsmRc.DSM_RC_MORE_DATA)
            {
                var copy = response.GetObj(false);
                // Ids are compared as long and the largest is kept; for example, hits with ids 5
                // then 9 leave 9.
                if (found == null || (long)copy.objId > (long)found.Value.objId)
                {
                    found = copy;
                }
            }

            // The query is ended before rc is checked, so it is closed even on an error; the
            // return code of dsmEndQuery is ignored.
            dsmEndQuery(handle);
            // FINISHED with no hits returns null rather than throwing.
            Check(rc == TsmRc.DSM_RC_FINISHED ? (short)TsmRc.DSM_RC_OK : rc, nameof(dsmGetNextQObj));
            return found;
        }

        /// <summary>
        /// Retrieves the object into target; a length above 0 retrieves only that part from offset.
        /// </summary>
        public void Retrieve(dsStruct64_t objId, Stream target, long offset, long length)
        {
            using var idPtr = new MarshalObjectPtr<dsStruct64_t>(objId);
            using var part = new MarshalObjectPtr<PartialObjData>(new PartialObjData { stVersion = 1, partialObjOffset = offset, partialObjLength = length });
            // With a length of 0 or less no partial data is passed, so the whole object comes back
            // and offset is ignored; offset 100 with length 50 asks for bytes 100 to 149.
            var list = new dsmGetList { stVersion = 2, numObjId = 1, objId = idPtr.GetAddress(), partialObjData = length > 0 ? part.GetAddress() : IntPtr.Zero };
            // dsmTrue for mountWait makes the call wait for media to be mounted.
            Check(dsmBeginGetData(handle, dsmBool_t.dsmTrue, dsmGetType.gtArchive, ref list), nameof(dsmBeginGetData));
            try
            {
                var buffer = new byte[BufferSize];
                // The buffer is pinned so the address in block stays fixed while the API writes
                // into it.
                using var pin = new PinObject<byte[]>(buffer);
                var block = new DataBlk { stVersion = 1, bufferLen = (uint)buffer.Length, bufferPtr = pin.GetAddress() };
                short rc = dsmGetObj(handle, ref objId, ref block);
                // Each MORE_DATA leaves block.numBytes bytes in the buffer, which are written out
                // before the next block is fetched.
                while (rc == TsmRc.DSM_RC_MORE_DATA)
                {
                    target.Write(buffer, 0, (int)block.numBytes);
                    rc = dsmGetData(handle, ref block);
                }

                Check(rc == TsmRc.DSM_RC_FINISHED ? (short)TsmRc.DSM_RC_OK : rc, nameof(dsmGetObj));
                // The last block is still in the buffer when FINISHED arrives; for an object that
                // fits in one block, dsmGetObj returns FINISHED at once and this write is the only
                // one.
                target.Write(buffer, 0, (int)block.numBytes);
                Check(dsmEndGetObj(handle), nameof(dsmEndGetObj));
            }
            finally
            {
                // Runs even when a call failed, so the get-data session is always ended.
                dsmEndGetData(handle);
            }
        }

        public void Delete(dsStruct64_t objId)
        {
            Check(dsmBeginTxn(handle), nameof(dsmBeginTxn));
            var delInfo = new dsmDelInfo { archInfo = new delArch { stVersion = 1, objId = objId } };
            Check(dsmDeleteObj(handle, dsmDelType.dtArchive, delInfo), nameof(dsmDeleteObj));
            EndTxn();
        }

        public void RetentionEvent(dsStruct64_t objId, dsmEventType_t eventType)
        {
            using var idPtr = new MarshalObjectPtr<dsStruct64_t>(objId);
            var eventIn = new dsmRetentionEventIn_t
            {
                stVersion = 1,
                dsmHandle = handle,
                eventType = eventType,
                objList = new dsmObjList { stVersion = 1, numObjId = 1, objId = idPtr.GetAddress() },
            };
            var eventOut = new dsmRetentionEventOut_t { stVersion = 1 };
            Check(dsmBeginTxn(handle), nameof(dsmBeginTxn));
            Check(dsmRetentionEvent(ref eventIn, ref eventOut), nameof(dsmRetentionEvent));
            EndTxn();
        }

        /// <summary>
        /// The API's message text for a return code.
        /// </summary>
        public string Message(short rc)
        {
            using var msg = new SafeCoTaskMem(1025);
            dsmRCMsg(handle, rc, msg);
            return msg.GetStringAnsi();
        }

        public void Close()
        {
            // The IsOpen guard means dsmTerminate runs at most once per Open, even when both
            // Open's catch and Dispose call Close.
            if (IsOpen)
            {
                IsOpen = false;
                dsmTerminate(handle);
            }
        }

        public void Dispose()
        {
            Close();
        }

        private S_dsmObjName ObjectName(string hl, string ll)
        {
            return new S_dsmObjName { fs = FileSpace, hl = hl, ll = ll, objType = DSM_OBJ_FILE };
        }

        private void EndTxn()
        {
            var txnIn = new dsmEndTxnExIn_t { stVersion = 1, dsmHandle = handle, vote = DSM_VOTE_COMMIT };
            var txnOut = new dsmEndTxnExOut_t { stVersion = 1 };
            short rc = dsmEndTxnEx(ref txnIn, ref txnOut);
            // On CHECK_REASON_CODE the reason (a DSM_RS_ABORT_ value) says why the server aborted.
            Check(rc == TsmRc.DSM_RC_CHECK_REASON_CODE ? (short)txnOut.reason : rc, nameof(dsmEndTxnEx));
        }

        private void SendData(byte[] buffer, int offset, int count)
        {
            using var pin = new PinObject<byte[]>(buffer);
            // The pinned address is moved by offset and both lengths are count, so only
            // buffer[offset..offset+count) is sent; offset 10 with count 100 sends bytes 10 to
            // 109.
            var block = new DataBlk { stVersion = 1, bufferLen = (uint)count, numBytes = (uint)count, bufferPtr = pin.GetAddress() + offset };
            Check(dsmSendData(handle, ref block), nameof(dsmSendData));
        }

        private void Check(short rc, string call)
        {
            // Any code other than OK throws, so callers first map the codes they expect, such as
            // FINISHED or an already registered file space, to OK.
            if (rc != TsmRc.DSM_RC_OK)
            {
                IsDirty = true;
                // Message makes one more API call on the same handle to get the text; its own
                // return code is ignored.
                throw new HybridStoreException(HybridStoreStatus.UnknownError, $"The TSM call {call} failed with return code {rc}: {Message(rc)}");
            }
        }

        /// <summary>
        /// Write-only stream that sends what is written as the data of the object being archived.
        /// </summary>
        private sealed class SendStream : Stream
        {
            private readonly TsmConnection connection;

            public SendStream(TsmConnection connection) => this.connection = connection;

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            /// <summary>
            /// Nothing is buffered, because each Write already sends its bytes.
            /// </summary>
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            /// <summary>
            /// A failing send throws out of writeData, and Archive's catch then handles it.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) => connection.SendData(buffer, offset, count);
        }

        [DllImport(ApiLibrary)] private static extern short dsmSetUp(dsmBool_t mtFlag, ref S_envSetUp envSetUpP);
        [DllImport(ApiLibrary)] private static extern short dsmInitEx(out uint dsmHandleP, ref dsmInitExIn_t dsmInitExInP, ref dsmInitExOut_t dsmInitExOutP);
        [DllImport(ApiLibrary)] private static extern short dsmRegisterFS(uint dsmHandle, ref S_regFSData regFilespaceP);
        [DllImport(ApiLibrary)] private static extern short dsmTerminate(uint dsmHandle);
        [DllImport(ApiLibrary)] private static extern short dsmRCMsg(uint dsmHandle, short dsmRC, SafeCoTaskMem msg);
        [DllImport(ApiLibrary)] private static extern short dsmBeginTxn(uint dsmHandle);
        [DllImport(ApiLibrary)] private static extern short dsmEndTxnEx(ref dsmEndTxnExIn_t dsmEndTxnExInP, ref dsmEndTxnExOut_t dsmEndTxnExOutP);
        [DllImport(ApiLibrary)] private static extern short dsmBindMC(uint dsmHandle, ref S_dsmObjName objNameP, dsmSendType sendType, ref mcBindKey mcBindKeyP);
        [DllImport(ApiLibrary)] private static extern short dsmSendObj(uint dsmHandle, dsmSendType sendType, ref S_sndArchiveData sendBuff, ref S_dsmObjName objNameP, ref ObjAttr objAttrPtr, IntPtr dataBlkPtr);
        [DllImport(ApiLibrary)] private static extern short dsmSendData(uint dsmHandle, ref DataBlk dataBlkPtr);
        [DllImport(ApiLibrary)] private static extern short dsmEndSendObjEx(ref dsmEndSendObjExIn_t dsmEndSendObjExInP, ref dsmEndSendObjExOut_t dsmEndSendObjExOutP);
        [DllImport(ApiLibrary)] private static extern short dsmBeginQuery(uint dsmHandle, dsmQueryType queryType, ref S_qryArchiveData queryBuffer);
        [DllImport(ApiLibrary)] private static extern short dsmGetNextQObj(uint dsmHandle, ref DataBlk dataBlkPtr);
        [DllImport(ApiLibrary)] private static extern short dsmEndQuery(uint dsmHandle);
        [DllImport(ApiLibrary)] private static extern short dsmBeginGetData(uint dsmHandle, dsmBool_t mountWait, dsmGetType getType, ref dsmGetList dsmGetObjListP);
        [DllImport(ApiLibrary)] private static extern short dsmGetObj(uint dsmHandle, ref dsStruct64_t objIdP, ref DataBlk dataBlkPtr);
        [DllImport(ApiLibrary)] private static extern short dsmGetData(uint dsmHandle, ref DataBlk dataBlkPtr);
        [DllImport(ApiLibrary)] private static extern short dsmEndGetObj(uint dsmHandle);
        [DllImport(ApiLibrary)] private static extern short dsmEndGetData(uint dsmHandle);
        [DllImport(ApiLibrary)] private static extern short dsmDeleteObj(uint dsmHandle, dsmDelType delType, dsmDelInfo delInfo);
        [DllImport(ApiLibrary)] private static extern short dsmRetentionEvent(ref dsmRetentionEventIn_t dsmRetentionEventInP, ref dsmRetentionEventOut_t dsmRetentionEventOutP);
    }
}
