/*
 * Runs the tester form's store jobs: write, read, save, verify, info, duplicate, delete, extend
 * retention, mass runs, part reads, decrypting and MD5 hashing. Most handlers read ids, scheme and
 * dates from the boxes and open a connection with ConnectAny. They then make one store call, over
 * WCF (OBTARIX types, run through Task.Run) when hs.IsWcf is set or over gRPC
 * (HybridStore.API.gRPC types) otherwise, and report in an InfoBox with timings and DumpError
 * text. The mass jobs go through MassWrite or MassRead into MassRun, linked by the id file from
 * GetSaveFile: writes append ids to it and reads take them back. The handlers share the form
 * fields schemeId, lastSavedFile, clientId, clientIdStr and Settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Grpc.Core;
using HybridStore.API;
using HybridStore.API.gRPC;
using ProtoBuf.Grpc;

namespace HybridStoreTester
{
    // Form Init / Misc
    public partial class TestMainForm : Form
    {
        void btn_RetAddYear_Click(object sender, EventArgs e)
        {
            // When the picker is unchecked, its Value is not used as the base: the year is added
            // to the current time instead, and the box is checked so the new date counts.
            var origin = date_Retention.Value;
            if (!date_Retention.Checked)
            {
                origin = DateTime.Now;
                date_Retention.Checked = true;
            }
            date_Retention.Value = origin.AddYears(1);
        }

        void btn_RetNow_Click(object sender, EventArgs e)
        {
            date_Retention.Checked = true;
            date_Retention.Value = DateTime.Now;
        }

        void btn_ContentFile_Click(object sender, EventArgs e)
        {
            // Only on OK are the Size and Filename boxes refilled, with the chosen file's length
            // in bytes and its name without the folder.
            if (SelectFileDlg(this, txt_ContentFile, null))
            {
                var fi = new FileInfo(txt_ContentFile.Text);
                txt_Size.Text = fi.Length.ToString();
                txt_Filename.Text = fi.Name;
            }
        }

        // Misc
        public static bool SelectDirectoryDlg(IWin32Window parent, Control txt)
        {
            // The chosen folder replaces the text of txt. A cancelled dialog returns false and
            // leaves txt unchanged. A non-empty current text becomes the starting folder.
            using var dialog = new FolderBrowserDialog();

            var path = txt.Text;
            dialog.Description = "Select a path";
            if (!string.IsNullOrEmpty(path))
                dialog.SelectedPath = path;

            if (dialog.ShowDialog(parent) == DialogResult.OK)
            {
                txt.Text = dialog.SelectedPath;
                return true;
            }
            return false;
        }

        public static bool SelectFileDlg(IWin32Window parent, Control txt, string? filter, string? defaultFolder = null)
        {
            // Picks one existing file and writes it back into txt. defaultFolder is used only when
            // txt holds a bare name with no folder part. The dialog then starts there, and a file
            // picked in that same folder (compared ignoring case) is stored again as a bare name,
            // which GetSaveFile later resolves against the save directory.
            using var dialog = new OpenFileDialog();
            var useDefaultFolder = false;
            dialog.CheckPathExists = true;
            dialog.CheckFileExists = true;
            if (filter != null)
                dialog.Filter = filter;
            dialog.Multiselect = false;

            dialog.FileName = txt.Text;
            if (!string.IsNullOrEmpty(txt.Text))
            {
                var folder = Path.GetDirectoryName(txt.Text);
                if (string.IsNullOrEmpty(folder))
                {
                    useDefaultFolder = true;
                    folder = defaultFolder;
                }
                dialog.InitialDirectory = folder;
            }

            if (dialog.ShowDialog(parent) == DialogResult.OK)
            {
                var file = dialog.FileName;

                if (useDefaultFolder && string.Equals(Path.GetDirectoryName(file), defaultFolder, StringComparison.CurrentCultureIgnoreCase))
                    file = Path.GetFileName(file);

                // A ComboBox gets the file added to its list and selected. Any other control just
                // takes the text.
                if (txt is ComboBox box)
                    AddIfNotThere(box, file, true);
                else if (txt != null)
                    txt.Text = file;

                return true;
            }
            return false;
        }

        static void AddIfNotThere(ComboBox box, string item, bool select = false)
        {
            if (!box.Items.Contains(item))
            {
                var index = box.Items.Add(item);
                if (select) box.SelectedIndex = index;
            }

            // With select, the loop selects the first item that equals item ignoring case and
            // stops there.
            if (select)
            {
                for (var i = 0; i < box.Items.Count; i++)
                {
                    var text = box.Items[i] as string;
                    if (string.Equals(item, text, StringComparison.InvariantCultureIgnoreCase))
                    {
                        box.SelectedIndex = i;
                        return;
                    }
                }
            }

        }

        private int GetSchemeId()
        {
            // Takes the leading number of the scheme box: the text before the first space, then
            // the text before the first '('. So '12 (x)' and '12(x)' both give 12. An empty or
            // non-numeric box makes Convert.ToInt32 throw, and the calling handler's catch shows
            // that.
            return Convert.ToInt32(txt_SchemeId.Text.Trim().Split(' ').First().Split('(').First().Trim());
        }

        // Create (write)
        async void btn_Write_Click(object sender, EventArgs e)
        {
            // The size, checksum and retention date in the report come from the request as GetData
            // filled it, not from the service's answer. Only the service call itself is timed.
            using var afe = new AutoFormEnable(this);
            try
            {

                var hs = ConnectAny();

                // Kept in the form field schemeId as well as placed on the request.
                schemeId = GetSchemeId();

                var newId = 0L;
                var requestSize = -1L;
                var requestCheckSum = string.Empty;
                // Call errors are kept rather than thrown, so the report below still shows what
                // was sent. error stays null when the call succeeds but returns id 0.
                Exception? error = null;
                DateTime requestRetentionDate;

                var sw = new Stopwatch();
                if (hs.IsWcf)
                {
                    // The WCF request carries the client id as text (clientIdStr), the gRPC one as
                    // clientId. After GetData, the request's size, checksum and retention date are
                    // read back for the report.
                    var wfr = new OBTARIX.HsWriteRequest { ClientId = clientIdStr };
                    GetData(GetDataInfo(), ref wfr);
                    wfr.Scheme = schemeId;

                    // data that was used
                    requestSize = wfr.Size;
                    requestCheckSum = wfr.CheckSum;
                    requestRetentionDate = wfr.RetentionDate;

                    sw.Start();
                    try {
                        // The WCF client call runs on a pool thread through Task.Run, and the
                        // await resumes the handler on the UI thread.
                        var response = await Task.Run(() => hs.Wcf.WriteFileAsync(wfr));
                        newId = response.Id;
                    } catch (Exception ex) {
                        error = ex;
                    }
                    sw.Stop();
                }
                else // gRPC
                {
                    var wfr = new HsWriteRequestMetadata { ClientId = clientId, Scheme = schemeId };
                    // For gRPC, the content travels as a separate stream returned by GetData and
                    // disposed when the handler ends. The metadata object only describes that
                    // content.
                    using var strm = GetData(GetDataInfo(), ref wfr);

                    // data that was used
                    requestSize = wfr.Size;
                    // When the metadata has no checksum, this fixed checksum string is reported
                    // instead.
                    requestCheckSum = wfr.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E";
                    requestRetentionDate = wfr.RetentionDate;

                    sw.Start();
                    try {
                        var response = await hs.Grpc.WriteFile(wfr, strm);
                        newId = response.Id;
                    } catch (Exception ex) {
                        error = ex;
                    }
                    sw.Stop();
                }

                var resultText = $"Size: \t{requestSize}\r\n" +
                    $"Md5:  \t{requestCheckSum}\r\n" +
                    $"RetDate:\t{RetDateDisplay(requestRetentionDate, true)}\t(local: {RetDateDisplay(requestRetentionDate, false)})\r\n" +
                    $"\r\nHsFileId:\t{(newId == 0 ? "<none>" : newId.ToString())}\r\n" +
                    $"Duration:\t{sw.ElapsedMilliseconds} ms\r\n" +
                    $"Client:\t{hs.GetInfo()} \r\n";

                // A zero id is the only failure signal here. The message then carries the caught
                // exception, or nothing when there was none. On success the new id goes into the
                // HsFileId box and Settings, ready for the jobs that follow.
                if (newId == 0) {
                    InfoBox.ShowInfo(this, "Error, failed to write a file!\r\n\r\n" + resultText + "\r\n\r\n" + DumpError(error), "ERROR");
                } else {
                    InfoBox.ShowInfo(this, "Success, the file was written!\r\n\r\n" + resultText, "SUCCESS");
                    txt_HsFileId.Text = newId.ToString();
                    Settings.HsFileId = txt_HsFileId.Text;
                }

            }
            catch (Exception ex)
            {
                // Reached for errors outside the call itself, such as an unparsable scheme box.
                MessageBox.Show(ex.Message, "Error during write", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // Read
        bool UseSharedId() { return chk_UseSharedId.Checked; }

        long ConvertToId(string txt)
        {

            // Reduces a path or name to its id token and reads that as base 36, with digits 0-9
            // then a-z. The folder, then the extension, then everything up to the last '_' are cut
            // off. Example: 'C:\x\doc_1z.bin' becomes 'doc_1z', then '1z', then 1*36 + 35 = 71.
            var index = txt.LastIndexOf('\\');
            if (index >= 0) txt = txt.Substring(index + 1);

            index = txt.LastIndexOf('.');
            if (index > 0) txt = txt.Substring(0, index);

            // Path.GetFileName also drops anything before a '/' separator, which the backslash
            // search above does not catch.
            txt = Path.GetFileName(txt);
            index = txt.LastIndexOf('_');
            if (index >= 0) txt = txt.Substring(index + 1);

            long res = 0;
            foreach (int c in txt)
            {
                // Parsing stops at the first character outside 0-9 and a-z, uppercase included,
                // and returns the value built so far. An empty token gives 0.
                if (c >= '0' && c <= '9') { res = (res * 36) + (c - '0'); }
                else if (c >= 'a' && c <= 'z') { res = (res * 36) + (c - 'a' + 10); }
                else return res; // invalid char
            }

            return res;
        }


        HybridStore.API.gRPC.DownloadPartRequest GetDownloadPartRequest(HybridStore.API.gRPC.HsReadRequest rr, long pos, int len, bool lastCall)
        {
            // Copies client, id and flags from the gRPC read request; lastCall becomes Finish.
            return new HybridStore.API.gRPC.DownloadPartRequest { 
                ClientId = rr.ClientId, Id = rr.Id, Flags = rr.Flags,
                Offset = pos,
                Size = len,
                Finish = lastCall
            };
        }

        HybridStore.API.gRPC.HsReadRangeRequest GetFileRangeRequest(HybridStore.API.gRPC.HsReadRequest rr, long pos, int len)
        {
            return new HybridStore.API.gRPC.HsReadRangeRequest
            {
                ClientId = rr.ClientId,
                Id = rr.Id,
                Flags = rr.Flags,
                Position = pos,
                Length = len
            };
        }

        /// <summary>
        /// Flags is 1 for a shared-id lookup and 0 for a plain file id. GetFileIdFromUser decides
        /// which, and it may rewrite the HsFileId box.
        /// </summary>
        HybridStore.API.gRPC.HsReadRequest GetFileRequestGrpc(out bool bySharedId)
        {
            var id = 0L;
            (id, bySharedId) = GetFileIdFromUser();
            return new HybridStore.API.gRPC.HsReadRequest
            {
                ClientId = clientId,
                Id = id,
                Flags = bySharedId ? 1 : 0
            };
        }

        /// <summary>
        /// The WCF twins copy the same fields into OBTARIX's own request shapes, whose property
        /// names differ.
        /// </summary>
        OBTARIX.DownloadPartRequest GetDownloadPartRequest(OBTARIX.HsReadRequest rr, long pos, int len, bool lastCall)
        {
            return new OBTARIX.DownloadPartRequest { 
                clientId = rr.ClientId, 
                fileId = rr.Id, 
                flags = rr.Flags,
                offset = pos, 
                size = len, 
                finish = lastCall
            };
        }

        OBTARIX.HsReadRangeRequest GetFileRangeRequest(OBTARIX.HsReadRequest rr, long pos, int len)
        {
            return new OBTARIX.HsReadRangeRequest
            {
                ClientId = rr.ClientId,
                Id = rr.Id,
                Flags = rr.Flags,
                Position = pos,
                Length = len
            };
        }



        (long id, bool bySharedId) GetFileIdFromUser()
        {
            // A decimal box is a plain file id, read as a shared id only if the SharedId box is
            // ticked. Any other text is decoded with ConvertToId and forced to a shared id. The
            // box and Settings are then rewritten in a normalized form, so the next read parses it
            // the same way.
            var txtId = txt_HsFileId.Text.Trim();
            var bySharedId = UseSharedId();

            if (!long.TryParse(txtId, out long id))
            {
                id = ConvertToId(txtId);
                // Ids below 2176782335 are rendered with length 6 in base 36, larger ones with
                // length 8 (36^6 is 2176782336). Example: '_1z' decodes to 71, and the box becomes
                // '_' plus 71 rendered with length 6.
                int len = ((id < 2176782335) ? 6 : 8);
                txt_HsFileId.Text = "_" + HybridStore.API.Utils.NumberToString(id, len, 36);
                Settings.HsFileId = txt_HsFileId.Text;
                bySharedId = true;
            }

            return (id, bySharedId);
        }

        OBTARIX.HsReadRequest GetFileRequest(out bool bySharedId)
        {
            var id = 0L;
            (id, bySharedId) = GetFileIdFromUser();
            return new OBTARIX.HsReadRequest
            {
                ClientId = clientIdStr,
                Id = id,
                Flags = bySharedId ? 1 : 0
            };
        }

        /// <summary>
        /// Save File and Read share ReadFile. Only Save File passes true, so only it gives
        /// ReadStream a directory to save into.
        /// </summary>
        async void btn_SaveFile_Click(object sender, EventArgs e)
        {
            using var afe = new AutoFormEnable(this);
            await ReadFile(true);
        }

        async void btn_Read_Click(object sender, EventArgs e)
        {
            using var afe = new AutoFormEnable(this);
            await ReadFile(false);
        }

        string RetDateDisplay(DateTime retDateUtc, bool useUtc)
        {           
            // Dates at or after s_DateForever print as 'Forever'. The value is taken as UTC:
            // useUtc prints it as is, otherwise ToLocalTime converts it first.
            if (retDateUtc >= s_DateForever)
                return "Forever";

            return useUtc ? retDateUtc.ToString() : retDateUtc.ToLocalTime().ToString();
        }

        private string GetSaveFile()
        {
            // A rooted id-file name is used as is. A bare or relative one is placed under the save
            // directory, which GetSaveDirectory creates if needed.
            var file = txt_MassFile.Text;
            if (!Path.IsPathRooted(file))
                file = Path.Combine(GetSaveDirectory(), file);
            return file;
        }

        private string GetSaveDirectory()
        {
            var folder = txt_SaveDir.Text;
            // An empty box falls back to a HybridStoreTest folder under the temp path, and that
            // folder is written into the box so the user sees where files go.
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Path.GetTempPath(), "HybridStoreTest");
                txt_SaveDir.Text = folder;
            }
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);

            return folder;
        }

        FileInfo[] OpenFiles(string? filter, bool multi)
        {
            // Returns an empty array when the dialog is cancelled, which callers test with Length
            // == 0. multi allows several files.
            return OpenFiles(filter, multi, string.Empty);
        }

        FileInfo[] OpenFiles(string? filter, bool multi, string initialDirectory)
        {
            using var dialog = new OpenFileDialog();
            dialog.CheckPathExists = true;
            dialog.CheckFileExists = true;
            dialog.Multiselect = multi;
            if (filter != null)
                dialog.Filter = filter;

            if (!string.IsNullOrEmpty(initialDirectory))
                dialog.InitialDirectory = initialDirectory;

            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                var fns = dialog.FileNames;

                var res = new FileInfo[fns.Length];
                for (var i = 0; i < res.Length; i++)
                    res[i] = new FileInfo(fns[i]);

                return res;
            }
            return new FileInfo[0];
        }

        async Task ReadFile(bool saveFile)
        {
            // Cleared first, so a failed read leaves the Open button pointing at the save folder
            // rather than at an older file.
            lastSavedFile = null;

            try
            {
                var hs = ConnectAny();

                // preparation
                var infoCall = "";
                var infoTime = "";
                string? savedFile = null;
                string? saveDirectory = null;
                // Without saveFile the directory stays null, and ReadStream gets no place to save.
                if (saveFile)
                    saveDirectory = GetSaveDirectory();

                Exception? error = null;
                if (hs.IsWcf)
                {
                    // WCF returns info and the data stream in one response. swCall times the call,
                    // and swRead only the stream read that follows.
                    var rr = GetFileRequest(out bool bySharedId);

                    OBTARIX.HsReadResponse wfres = null;
                    var swCall = Stopwatch.StartNew();
                    var swRead = new Stopwatch();

                    try
                    {
                        wfres = await Task.Run(() => hs.Wcf.ReadFileAsync(rr));

                        // The info text is built as soon as the response arrives, so a later
                        // stream error still reports name, size and checksum.
                        infoCall = DumpFileInfo(bySharedId, rr, wfres);
                    }
                    catch (Exception ex)
                    {
                        // With no response, only the requested id can be reported.
                        infoCall = DumpFileInfo(bySharedId, rr);
                        error = ex;
                    }
                    swCall.Stop();

                    // A failed call leaves wfres null, so there is nothing to read and only the
                    // call time is shown.
                    if (wfres != null)
                    {
                        try
                        {
                            swRead.Start();
                            // 0 is passed where MassReadOne passes the file's id.
                            savedFile = await ReadStream(wfres.Data, wfres.CheckSum, wfres.Size, wfres.Name, saveDirectory, 0);
                            lastSavedFile = savedFile;
                        }
                        catch (Exception ex)
                        {
                            error = ex;
                        }
                        swRead.Stop();

                        infoTime = $"Duration Call:\t{swCall.ElapsedMilliseconds} ms\r\nDuration Read:\t{swRead.ElapsedMilliseconds} ms\r\n";
                    }
                    else
                    {
                        infoTime = $"Duration Call:\t{swCall.ElapsedMilliseconds} ms\r\n";
                    }

                }
                else // gRPC
                {
                    // read Info and content at once
                    var rr = GetFileRequestGrpc(out bool bySharedId);

                    // Unlike the WCF branch, swCall runs from before the call to the end of the
                    // read; swRead starts only after the stream is open.
                    var swCall = Stopwatch.StartNew();
                    var swRead = new Stopwatch();
                    try
                    {
                        // ReadAsyncStream returns the metadata and an open stream as a pair. The
                        // stream is disposed when the try block ends.
                        var data = await hs.Grpc.ReadAsyncStream(rr);
                        var info = data.Item1;
                        using var strm = data.Item2;
                        swRead.Start();

                        // A missing checksum or name in the metadata falls back to the fixed
                        // checksum string and 'unknown.bin'.
                        savedFile = await ReadStream(strm, info.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E", info.Size, info.Name ?? "unknown.bin", saveDirectory, 0);
                        lastSavedFile = savedFile;
                        // The info text is built only after the read, so a read error reports just
                        // the requested id.
                        infoCall = DumpFileInfo(bySharedId, rr, info);
                    }
                    catch (Exception ex)
                    {
                        infoCall = DumpFileInfo(bySharedId, rr);
                        error = ex;
                    }
                    swCall.Stop();
                    swRead.Stop();

                    infoTime = $"Duration Call:\t{swCall.ElapsedMilliseconds} ms\r\nDuration Read:\t{swRead.ElapsedMilliseconds} ms\r\n";
                }

                // The saved path is added whenever ReadStream returned one, in the error report as
                // well as on success.
                if (error != null)
                {
                    var msg = "Error, failed read from archive!\r\n\r\n" + infoCall + "\r\n\r\n" + infoTime;
                    if (!string.IsNullOrEmpty(savedFile))
                        msg += string.Format("\r\n\r\nFile was saved here:\r\n{0}", savedFile);

                    msg += "\r\n\r\n" + DumpError(error);

                    InfoBox.ShowInfo(this, msg, "ERROR");
                }
                else
                {
                    var msg = "Success, the file was read!\r\n\r\n" + infoCall + "\r\n\r\n" + infoTime;
                    if (!string.IsNullOrEmpty(savedFile))
                        msg += string.Format("\r\n\r\nFile was saved here:\r\n{0}", savedFile);

                    InfoBox.ShowInfo(this, msg, "SUCCESS");
                }

            }
            catch (Exception ex)
            {
                // Errors outside the call end here, such as from ConnectAny or GetSaveDirectory.
                MessageBox.Show(DumpError(ex), "Error during read", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        async Task VerifyFile()
        {
            try
            {
                // Asks the service to verify the file. The caption is the status text from
                // Utils.GetStatus, and the body adds the formatted Info JSON and the whole
                // response as JSON.
                var hs = ConnectAny();

                Exception? error = null;
                var infoCall = "";
                var caption = "";

                var swCall = new Stopwatch();
                if (hs.IsWcf)
                {
                    try
                    {
                        var rr = GetFileRequest(out bool bySharedId);
                        swCall.Start();
                        var response = await Task.Run(() => hs.Wcf.VerifyFileAsync(rr));
                        swCall.Stop();

                        infoCall = DumpFileInfo(bySharedId, rr, response);

                        infoCall += "\r\n " + JsonHelper.FormatJson(response.Info);
                        infoCall += "\r\n\r\n" + Utils.ToJSONFromWcf(response);
                        
                        caption = Utils.GetStatus(response);
                    }
                    catch (Exception ex)
                    {
                        swCall.Stop();
                        error = ex;
                    }
                }
                else // gRPC
                {
                    try
                    {
                        var rr = GetFileRequestGrpc(out bool bySharedId);
                        swCall.Start();
                        var response = await hs.Grpc.VerifyFile(rr);
                        swCall.Stop();

                        // Info or its Metadata may be null. The nullable DumpFileInfo overload
                        // then prints empty fields.
                        infoCall = DumpFileInfo(bySharedId, rr, response.Info?.Metadata);

                        infoCall += "\r\n " + JsonHelper.FormatJson(response.Info?.Info);
                        infoCall += "\r\n\r\n" + Utils.ToJSONFromGrpc(response);
                        
                        caption = Utils.GetStatus(response);
                    }
                    catch (Exception ex)
                    {
                        swCall.Stop();
                        error = ex;
                    }
                }


                if (error != null)
                {
                    // infoCall is set only after a successful call, so this report holds just the
                    // error text.
                    var msg = "Error, failed to verify hybrid store!\r\n\r\n" + infoCall;

                    msg += "\r\n\r\n" + DumpError(error);

                    InfoBox.ShowInfo(this, msg, "ERROR");
                }
                else
                {
                    // caption serves both as the box title and as the first line of the text.
                    var msg = caption + "!\r\n\r\n" + infoCall;

                    InfoBox.ShowInfo(this, msg, caption);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error during read", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        async void btn_ReadInfo_Click(object sender, EventArgs e)
        {
            using var afe = new AutoFormEnable(this);
            // Reads only the file's metadata and Info, not its content.
            var swInfo = new Stopwatch();
            try
            {
                var hs = ConnectAny();

                Exception? error = null;
                var infoCall = "";
                if (hs.IsWcf)
                {
                    var rr = GetFileRequest(out bool bySharedId);

                    try
                    {
                        swInfo.Start();
                        var fri = await Task.Run(() => hs.Wcf.ReadInfoAsync(rr));
                        swInfo.Stop();
                        infoCall = DumpFileInfo(bySharedId, rr, fri);
                        infoCall += "\r\n\r\n" + JsonHelper.FormatJson(fri.Info);
                    }
                    catch (Exception ex)
                    {
                        swInfo.Stop();
                        infoCall = DumpFileInfo(bySharedId, rr);
                        error = ex;
                    }

                }
                else // gRPC
                {
                    var rr = GetFileRequestGrpc(out bool bySharedId);

                    try
                    {
                        swInfo.Start();
                        var res = await hs.Grpc.ReadInfo(rr);
                        swInfo.Stop();
                        infoCall = DumpFileInfo(bySharedId, rr, res.Metadata);
                        infoCall += "\r\n\r\n" + JsonHelper.FormatJson(res.Info);
                    }
                    catch (Exception ex)
                    {
                        swInfo.Stop();
                        infoCall = DumpFileInfo(bySharedId, rr);
                        error = ex;
                    }
                }

                if (error != null)
                {
                    var msg = "Error, failed read from archive!\r\n\r\n" + infoCall;

                    msg += "\r\n\r\n" + DumpError(error);

                    InfoBox.ShowInfo(this, msg, "ERROR");
                }
                else
                {
                    var msg = "Success, the file was read!\r\n\r\n" + infoCall;

                    InfoBox.ShowInfo(this, msg, "SUCCESS");
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error during read", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }



        string DumpFileInfo(bool bySharedId, HybridStore.API.gRPC.HsReadRequest request, HybridStore.API.gRPC.HsFileMetadata? response)
        {
            // Missing metadata is replaced by an empty object, so every line still prints, with
            // empty or default values.
            if (response == null)
                response = new HybridStore.API.gRPC.HsFileMetadata();

            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n" +
                $"Name:    \t{response.Name}\r\n" +
                $"Scheme:  \t{response.Scheme}\r\n" +
                $"Type:    \t{response.FileType}\r\n" +
                $"Creation:\t{RetDateDisplay(response.CreationDate, true)}\t(local: {RetDateDisplay(response.CreationDate, false)})\r\n" +
                $"RetDate: \t{RetDateDisplay(response.RetentionDate, true)}\t(local: {RetDateDisplay(response.RetentionDate, false)})\r\n" +
                $"Size:    \t{response.Size}\r\n" +
                $"Md5:     \t{response.CheckSum}\r\n";
        }

        string DumpFileInfo(bool bySharedId, HybridStore.API.gRPC.HsReadRequest request, HybridStore.API.gRPC.HsReadResponse response)
        {
            // A null Metadata is replaced on the response itself, so the caller's response object
            // also gains the empty Metadata.
            var inf = response.Metadata ?? (response.Metadata = new HybridStore.API.gRPC.HsFileMetadata());
            return DumpFileInfo(bySharedId, request, inf);
        }

        string DumpFileInfo(bool bySharedId, HybridStore.API.gRPC.HsReadRequest request)
        {
            // Used when the call failed and only the requested id is known.
            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n";
        }



        string DumpFileInfo(bool bySharedId, OBTARIX.HsReadRequest request, OBTARIX.HsInfoResponse response)
        {
            // The WCF overloads print the same lines, each from its own OBTARIX response type.
            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n" +
                $"Name:    \t{response.Name}\r\n" +
                $"Scheme:  \t{response.Scheme}\r\n" +
                $"Type:    \t{response.FileType}\r\n" +
                $"Creation:\t{RetDateDisplay(response.CreationDate, true)}\t(local: {RetDateDisplay(response.CreationDate, false)})\r\n" +
                $"RetDate: \t{RetDateDisplay(response.RetentionDate, true)}\t(local: {RetDateDisplay(response.RetentionDate, false)})\r\n" +
                $"Size:    \t{response.Size}\r\n" +
                $"Md5:     \t{response.CheckSum}\r\n";
        }

        string DumpFileInfo(bool bySharedId, OBTARIX.HsReadRequest request, OBTARIX.HsReadResponse response)
        {
            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n" +
                $"Name:    \t{response.Name}\r\n" +
                $"Scheme:  \t{response.Scheme}\r\n" +
                $"Type:    \t{response.FileType}\r\n" +
                $"Creation:\t{RetDateDisplay(response.CreationDate, true)}\t(local: {RetDateDisplay(response.CreationDate, false)})\r\n" +
                $"RetDate: \t{RetDateDisplay(response.RetentionDate, true)}\t(local: {RetDateDisplay(response.RetentionDate, false)})\r\n" +
                $"Size:    \t{response.Size}\r\n" +
                $"Md5:     \t{response.CheckSum}\r\n";
        }

        string DumpFileInfo(bool bySharedId, OBTARIX.HsReadRequest request, OBTARIX.HsVerificationResponse response)
        {
            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n" +
                $"Name:    \t{response.Name}\r\n" +
                $"Scheme:  \t{response.Scheme}\r\n" +
                $"Type:    \t{response.FileType}\r\n" +
                $"Creation:\t{RetDateDisplay(response.CreationDate, true)}\t(local: {RetDateDisplay(response.CreationDate, false)})\r\n" +
                $"RetDate: \t{RetDateDisplay(response.RetentionDate, true)}\t(local: {RetDateDisplay(response.RetentionDate, false)})\r\n" +
                $"Size:    \t{response.Size}\r\n" +
                $"Md5:     \t{response.CheckSum}\r\n";
        }

        string DumpFileInfo(bool bySharedId, OBTARIX.HsReadRequest request)
        {
            return $"{(bySharedId ? "SharedId" : "HsFileId")}:\t{request.Id}\r\n";
        }

        string DumpError(Exception? ex)
        {
            // Turns any exception into report text. gRPC errors are mapped to the store's fault
            // via ToHybridStoreFault, WCF faults use their Detail, and anything else shows its
            // type name and message. Null gives an empty string, so callers can append the result
            // unconditionally.
            if (ex == null) return "";

            var rpcErr = ex as RpcException;
            if (rpcErr != null) // GRPC error
            {
                var hsf = rpcErr.ToHybridStoreFault();
                return $"ErrorType:\t{nameof(HybridStoreFault)}\r\n" +
                    $"ErrorCode:\t{hsf.ErrorCode}\r\n" +
                    $"Operation:\t{hsf.Operation}\r\n" +
                    $"Message:\r\n{hsf.ErrorMessage}";
            }
            else if (ex is FaultException<OBTARIX.HybridStoreFault> wcfErr && wcfErr.Detail != null) // WCF error
            {
                var hsf = wcfErr.Detail;
                return $"ErrorType:\t{nameof(HybridStoreFault)}\r\n" +
                    $"ErrorCode:\t{hsf.ErrorCode}\r\n" +
                    $"Operation:\t{hsf.Operation}\r\n" +
                    $"Message:\r\n{hsf.ErrorMessage}";
            }
            else
            {
                return $"ErrorType:\t{ex.GetType().Name}\r\n" +
                    $"Message:\r\n{ex.Message}";
            }
        }

        // main 
        void btn_SaveDir_Click(object sender, EventArgs e)
        {
            SelectDirectoryDlg(this, txt_SaveDir);
        }

        static void OpenFileWithDefaultApp(string file)
        {
            // UseShellExecute lets the shell choose the program registered for the file, or open a
            // folder path in Explorer.
            System.Diagnostics.Process.Start(new ProcessStartInfo(file) { UseShellExecute = true });
        }

        void btn_SaveOpen_Click(object sender, EventArgs e)
        {
            // Only a last saved file inside the current save directory is highlighted. Otherwise,
            // including after a failed read, the folder itself is opened. The prefix check ignores
            // case.
            var saveDir = GetSaveDirectory();
            if (!string.IsNullOrEmpty(lastSavedFile) && lastSavedFile.StartsWith(saveDir, StringComparison.CurrentCultureIgnoreCase))
                OpenFolderAfterDownload(lastSavedFile, true);
            else
                OpenFolderAfterDownload(saveDir, false);
        }

        void OpenFolderAfterDownload(string path, bool isFile)
        {
            if (isFile)
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + path + "\"");
            else
                OpenFileWithDefaultApp(path);
        }

        async void btn_Duplicate_Click(object sender, EventArgs e)
        {
            // Duplicate copies an existing stored file, found by its decimal id, under the name,
            // retention date and scheme taken from the boxes.
            if (chk_UseSharedId.Checked)
            {
                MessageBox.Show("Duplicate using the 'SharedId' is not supported!");
                return;
            }

            using var afe = new AutoFormEnable(this);
            var sw = new Stopwatch();

            try
            {
                var hs = ConnectAny();
                schemeId = GetSchemeId();
                // Convert.ToInt64 needs a decimal id in the box. Shared-id text throws here and is
                // reported through the catch below.
                var oldId = Convert.ToInt64(txt_HsFileId.Text);
                var retentionDate = GetRetentionDate();
                var newId = 0L;
                if (hs.IsWcf)
                {
                    var dr = new OBTARIX.HsDuplicateRequest
                    {
                        ClientId = clientIdStr,
                        ExistingId = oldId,
                        Name = txt_Filename.Text,
                        RetentionDate = retentionDate,
                        Scheme = schemeId
                    };

                    sw.Start();
                    var wfres = await Task.Run(() => hs.Wcf.DuplicateFileAsync(dr));
                    sw.Stop();
                    newId = wfres.Id;
                }
                else // gRPC
                {
                    var dr = new HybridStore.API.gRPC.HsDuplicateRequest
                    {
                        ClientId = clientId,
                        ExistingId = oldId,
                        Name = txt_Filename.Text,
                        RetentionDate = retentionDate,
                        Scheme = schemeId
                    };

                    sw.Start();
                    var res = await hs.Grpc.DuplicateFile(dr);
                    sw.Stop();

                    newId = res.Id;
                }
                    // Reached only when the call returned. The new id replaces the HsFileId box,
                    // so the next job works on the copy.
                    var msg = $"Success, file was duplicated!\r\n\r\nHsFileId:\t{newId}\r\nDuration: \t{sw.ElapsedMilliseconds} ms\r\n";
                    InfoBox.ShowInfo(this, msg, "Success");

                    txt_HsFileId.Text = newId.ToString();
                    Settings.HsFileId = txt_HsFileId.Text;

            }
            catch (Exception ex)
            {
                // Stop does nothing if the failure came before Start, and the reported duration is
                // then 0.
                sw.Stop();
                var msg = $"Error during duplicate!\r\n\r\nDuration: \t{sw.ElapsedMilliseconds} ms\r\n\r\n" + DumpError(ex);
                InfoBox.ShowInfo(this, msg, "ERROR");
            }
        }

        // Settings follow the boxes; FormClosing saves them.
        void txt_Url_TextChanged(object sender, EventArgs e)
        {
            Settings.Url = txt_Url.Text;
        }

        void txt_Tenant_TextChanged(object sender, EventArgs e)
        {
            Settings.Tenant = txt_Tenant.Text;
        }

        void txt_HsFileId_TextChanged(object sender, EventArgs e)
        {
            Settings.HsFileId = txt_HsFileId.Text;
        }

        /// <summary>
        /// Shared by the SharedId, Show Ascii and use gRPC boxes; of these only SharedId is a
        /// setting.
        /// </summary>
        void chk_UseSharedId_CheckedChanged(object sender, EventArgs e)
        {
            Settings.IsSharedId = chk_UseSharedId.Checked;
        }

        void TestMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every box is copied into Settings again before saving, including those without a
            // change handler.
            Settings.Url = txt_Url.Text;
            Settings.Tenant = txt_Tenant.Text;
            Settings.TimeOut = txt_TimeOut.Text;
            Settings.SchemeId = txt_SchemeId.Text;
            Settings.HsFileId = txt_HsFileId.Text;
            Settings.IsSharedId = chk_UseSharedId.Checked;
            Settings.MassFile = txt_MassFile.Text;
            Settings.MassLimit = txt_MassLimit.Value.ToString();
            Settings.SaveDir = txt_SaveDir.Text;
            // A failed save is only reported. The form still closes, since e.Cancel is not set.
            try
            {
                TesterSettings.Save(Settings);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error saving the settings!\r\n\r\n" + ex.Message, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        // The form has nothing to do on a key or mouse release of its own; the controls do the work.
        void TestMainForm_KeyUp(object sender, KeyEventArgs e)
        {
        }

        void TestMainForm_MouseUp(object sender, MouseEventArgs e)
        {
        }

        void btn_LoadConfig_Click(object sender, EventArgs e)
        {
            // Only the first chosen file is loaded. A cancelled dialog does nothing.
            var files = OpenFiles("Config files (*.config;*.json)|*.config;*.json|All files (*.*)|*.*", false);
            if (files.Length == 0)
                return;

            try
            {
                LoadConfigFile(files[0].FullName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Error loading the config file!\r\n\r\n" + DumpError(ex), "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        async void btn_VerifyFile_Click(object sender, EventArgs e)
        {
            using var afe = new AutoFormEnable(this);
            await VerifyFile();
        }

        async void btn_Delete_Click(object sender, EventArgs e)
        {
            // DeleteFileResult and Done are the service's yes/no answers, which FileIdJob turns
            // into a success or an error report.
            await FileIdJob("Delete", "the file was deleted", "the file was not deleted", "", async (hs, fileId) => hs.IsWcf
                ? (await Task.Run(() => hs.Wcf.DeleteFileAsync(new OBTARIX.DeleteFileRequest(clientIdStr, fileId)))).DeleteFileResult
                : (await hs.Grpc.DeleteFile(new HsDeleteFileRequest { ClientId = clientId, Id = fileId })).Done);
        }

        async void btn_Extend_Click(object sender, EventArgs e)
        {
            // Read once, before the call, so the report shows the same date that was sent. The
            // info line is inserted between FileIdJob's id and duration lines.
            var retentionDate = GetRetentionDate();
            await FileIdJob("Extend Retention", "the retention date was changed", "the retention date was not changed",
                $"RetDate:\t{RetDateDisplay(retentionDate, true)}\t(local: {RetDateDisplay(retentionDate, false)})\r\n", async (hs, fileId) => hs.IsWcf
                ? (await Task.Run(() => hs.Wcf.ChangeRetentionTimeAsync(new OBTARIX.ChangeRetentionTimeRequest(clientIdStr, fileId, retentionDate)))).ChangeRetentionTimeResult
                : (await hs.Grpc.ChangeRetentionTime(new HsChangeRetentionTimeRequest { ClientId = clientId, Id = fileId, RetentionDate = retentionDate })).Done);
        }

        /// <summary>
        /// Delete and Extend Retention: one call on the file id in the HsFileId box, answered with
        /// done or not done.
        /// </summary>
        async Task FileIdJob(string job, string success, string failure, string info, Func<HsConnection, long, Task<bool>> call)
        {
            // DeleteFile and ChangeRetentionTime take only a file id, as Duplicate does.
            if (chk_UseSharedId.Checked)
            {
                // Only a decimal id is accepted. A shared id is refused before any connection is
                // made.
                MessageBox.Show(job + " using the 'SharedId' is not supported!");
                return;
            }

            using var afe = new AutoFormEnable(this);
            var sw = new Stopwatch();
            try
            {
                var hs = ConnectAny();
                // A non-decimal box throws here and is reported as an error with zero duration.
                var fileId = Convert.ToInt64(txt_HsFileId.Text);
                sw.Start();
                var done = await call(hs, fileId);
                sw.Stop();

                // Example: fileId 42 with Extend gives 'HsFileId: 42', then the RetDate line, then
                // the duration.
                info = $"HsFileId:\t{fileId}\r\n{info}Duration: \t{sw.ElapsedMilliseconds} ms\r\n";
                if (done)
                    InfoBox.ShowInfo(this, $"Success, {success}!\r\n\r\n" + info, "SUCCESS");
                else
                    InfoBox.ShowInfo(this, $"Error, {failure}!\r\n\r\n" + info, "ERROR");
            }
            catch (Exception ex)
            {
                sw.Stop();
                InfoBox.ShowInfo(this, $"Error during {job.ToLowerInvariant()}!\r\n\r\nDuration: \t{sw.ElapsedMilliseconds} ms\r\n\r\n" + DumpError(ex), "ERROR");
            }
        }

        // Mass testing: the id file holds one file id per line.
        void btn_MassFileSelect_Click(object sender, EventArgs e)
        {
            // The save directory is passed as the default folder, so a pick inside it is stored as
            // a bare name and later resolved by GetSaveFile.
            SelectFileDlg(this, txt_MassFile, "Text files (*.txt)|*.txt|All files (*.*)|*.*", GetSaveDirectory());
        }

        void btn_MassFileOpen_Click(object sender, EventArgs e)
        {
            // Opens the id file with its registered program.
            OpenFileWithDefaultApp(GetSaveFile());
        }

        void btn_MassFileClear_Click(object sender, EventArgs e)
        {
            // Empties the id file, creating it if it does not exist.
            File.WriteAllText(GetSaveFile(), string.Empty);
        }

        async void btn_MassWrite_Click(object sender, EventArgs e)
        {
            // One TestData object is reused and changed for each step. MassRun awaits each step
            // before starting the next, so each write sees its own counter.
            var dataInfo = GetDataInfo();
            var count = (int)txt_MassLimit.Value;
            await MassWrite("Mass Write", count, i =>
            {
                // Each text file gets its own header line, so no two are equal.
                dataInfo.UniqueCounterForText = i + 1;
                return (dataInfo, null);
            });
        }

        async void btn_MassWriteList_Click(object sender, EventArgs e)
        {
            var files = OpenFiles(null, true);
            if (files.Length == 0)
                return;
            var dataInfo = GetDataInfo();
            // Every chosen file is written with the same data settings, its content taken from the
            // file.
            await MassWrite("Write List of Files", files.Length, i => (dataInfo, files[i]));
        }

        async void btnMassWriteImport_Click(object sender, EventArgs e)
        {
            var import = OpenFiles("Text files (*.txt)|*.txt|All files (*.*)|*.*", false);
            if (import.Length == 0)
                return;
            // The import file names one file to archive per line.
            var files = File.ReadAllLines(import[0].FullName)
                .Select(l => l.Trim(new[] { '"', '\'', ' ', '\t' }))
                .Where(l => l.Length > 0)
                .Select(l => new FileInfo(l))
                .ToArray();
            // Quotes, apostrophes, spaces and tabs are trimmed from both ends of each line, and
            // blank lines are dropped. Example: a line '"C:\a b.txt"' names C:\a b.txt.
            var dataInfo = GetDataInfo();
            await MassWrite("Write Import File", files.Length, i => (dataInfo, files[i]));
        }

        /// <summary>
        /// Writes up to Limit files, each given by next(i) (generated content, or a file from disk
        /// when the FileInfo is set), and appends every new id to the id file.
        /// </summary>
        async Task MassWrite(string job, int count, Func<int, (TestData, FileInfo?)> next)
        {
            // The id file is resolved once. Each successful write appends its id right away, so a
            // cancelled or failing run keeps the ids written so far.
            using var afe = new AutoFormEnable(this);
            try
            {
                var hs = ConnectAny();
                schemeId = GetSchemeId();
                var idFile = GetSaveFile();
                // Lists longer than Limit are cut: with Limit 5 and 8 chosen files, only the first
                // 5 are written.
                count = Math.Min(count, (int)txt_MassLimit.Value);

                await MassRun(job, count, async i =>
                {
                    var (dataInfo, file) = next(i);
                    long newId;
                    if (hs.IsWcf)
                    {
                        var wfr = new OBTARIX.HsWriteRequest { ClientId = clientIdStr };
                        if (file != null)
                            GetData(dataInfo, file, ref wfr);
                        else
                            GetData(dataInfo, ref wfr);
                        wfr.Scheme = schemeId;
                        // The request's Data stream is disposed once the call returns.
                        using (wfr.Data)
                            newId = (await Task.Run(() => hs.Wcf.WriteFileAsync(wfr))).Id;
                    }
                    else // gRPC
                    {
                        var wfr = new HsWriteRequestMetadata { ClientId = clientId, Scheme = schemeId };
                        using var strm = file != null ? GetData(dataInfo, file, ref wfr) : GetData(dataInfo, ref wfr);
                        newId = (await hs.Grpc.WriteFile(wfr, strm)).Id;
                    }
                    // A zero id counts as a failure. Throwing makes MassRun count an error for
                    // this step and keeps 0 out of the id file.
                    if (newId == 0)
                        throw new Exception("No id was returned for " + (file?.FullName ?? dataInfo.name) + "!");
                    // Environment.NewLine keeps one id per line, as MassRead expects.
                    File.AppendAllText(idFile, newId + Environment.NewLine);
                    // The report line is the new id, a tab, then the file path or the generated
                    // name.
                    return $"{newId}\t{file?.FullName ?? dataInfo.name}";
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(DumpError(ex), "Error during " + job, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        async void btn_MassCheck_Click(object sender, EventArgs e)
        {
            // Mass Check reads each file without a save directory.
            await MassRead("Mass Check", (hs, id, bySharedId) => MassReadOne(hs, id, bySharedId, null));
        }

        async void btn_MassSave_Click(object sender, EventArgs e)
        {
            var saveDirectory = GetSaveDirectory();
            // The save directory is resolved once, before the run starts.
            await MassRead("Mass Save", (hs, id, bySharedId) => MassReadOne(hs, id, bySharedId, saveDirectory));
        }

        async void btn_MassVerify_Click(object sender, EventArgs e)
        {
            await MassRead("Mass Full Verify", async (hs, id, bySharedId) =>
            {
                string status;
                if (hs.IsWcf)
                    status = Utils.GetStatus(await Task.Run(() => hs.Wcf.VerifyFileAsync(new OBTARIX.HsReadRequest { ClientId = clientIdStr, Id = id, Flags = bySharedId ? 1 : 0 })));
                else // gRPC
                    status = Utils.GetStatus(await hs.Grpc.VerifyFile(new HybridStore.API.gRPC.HsReadRequest { ClientId = clientId, Id = id, Flags = bySharedId ? 1 : 0 }));
                // Any status other than SUCCESS becomes an exception, so MassRun counts it as an
                // error.
                if (status != "SUCCESS")
                    throw new Exception($"The verification of {id} failed ({status})!");
                return $"{id}\t{status}";
            });
        }

        /// <summary>
        /// Reads one file as Check File does; with a save directory the file is saved there, its
        /// name prefixed with the id.
        /// </summary>
        async Task<string> MassReadOne(HsConnection hs, long id, bool bySharedId, string? saveDirectory)
        {
            // The service's checksum, size and name go to ReadStream together with the id. The
            // report line is the id, OK and the returned path, separated by tabs.
            string? saved;
            if (hs.IsWcf)
            {
                var res = await Task.Run(() => hs.Wcf.ReadFileAsync(new OBTARIX.HsReadRequest { ClientId = clientIdStr, Id = id, Flags = bySharedId ? 1 : 0 }));
                // The WCF data stream is disposed once it has been read.
                using (res.Data)
                    saved = await ReadStream(res.Data, res.CheckSum, res.Size, res.Name, saveDirectory, id);
            }
            else // gRPC
            {
                var data = await hs.Grpc.ReadAsyncStream(new HybridStore.API.gRPC.HsReadRequest { ClientId = clientId, Id = id, Flags = bySharedId ? 1 : 0 });
                using var strm = data.Item2;
                // Item1 may be null here. Checksum, size and name then fall back to the fixed
                // checksum string, 0 and 'unknown.bin'.
                saved = await ReadStream(strm, data.Item1?.CheckSum ?? "D41D8CD98F00B204E9800998ECF8427E", data.Item1?.Size ?? 0, data.Item1?.Name ?? "unknown.bin", saveDirectory, id);
            }
            return $"{id}\tOK\t{saved}";
        }

        /// <summary>
        /// Runs job on the ids of the id file, up to Limit. A plain decimal id is read as Check
        /// File reads the HsFileId box (the SharedId box decides), any other text as a shared id.
        /// </summary>
        async Task MassRead(string job, Func<HsConnection, long, bool, Task<string>> readOne)
        {
            using var afe = new AutoFormEnable(this);
            try
            {
                var hs = ConnectAny();
                // Ids are read once, at the start: trimmed, blank lines skipped, at most Limit
                // taken. A missing id file throws before the cancel dialog opens.
                var ids = File.ReadAllLines(GetSaveFile())
                    .Select(l => l.Trim())
                    .Where(l => l.Length > 0)
                    .Take((int)txt_MassLimit.Value)
                    .ToArray();

                await MassRun(job, ids.Length, i =>
                {
                    // Example: '42' is read as id 42, shared only if the SharedId box is ticked.
                    // '_1z' decodes to 71 and is always read as a shared id. Unlike the
                    // single-file jobs, this leaves the HsFileId box unchanged.
                    var isNumber = long.TryParse(ids[i], out long id);
                    return isNumber ? readOne(hs, id, UseSharedId()) : readOne(hs, ConvertToId(ids[i]), true);
                });
            }
            catch (Exception ex)
            {
                MessageBox.Show(DumpError(ex), "Error during " + job, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Runs count steps with the cancel dialog open and reports each step's line or error.
        /// </summary>
        async Task MassRun(string job, int count, Func<int, Task<string>> step)
        {
            // Steps run one after another. The cancel flag is checked only between steps, so a
            // step already running finishes first.
            var dlg = new CancelDialog(this);
            dlg.Show(this);
            var report = new StringBuilder();
            var errors = 0;
            var done = 0;
            var sw = Stopwatch.StartNew();
            try
            {
                // done counts the steps attempted, successful or not. After the loop it tells how
                // far the run got.
                for (; done < count && !dlg.CancelClicked; done++)
                {
                    dlg.SafeSetInfo("{0}: {1} of {2}", job, done + 1, count);
                    try
                    {
                        // Each step's exception is caught and turned into one report line, so a
                        // failing step never stops the run.
                        report.AppendLine(await step(done));
                    }
                    catch (Exception ex)
                    {
                        errors++;
                        // Line breaks are flattened so each error fits on its step's single report
                        // line. Example: a failing third step gives '#3 ERROR' plus the error
                        // text.
                        report.AppendLine($"#{done + 1}\tERROR\t{DumpError(ex).Replace("\r\n", " ")}");
                    }
                }
            }
            finally
            {
                // The finally closes the dialog even if an exception escapes the loop.
                sw.Stop();
                dlg.SafeClose();
            }

            // Example: count 10, cancelled after 4 steps with 1 error, gives '3 of 10 done, 1
            // errors, cancelled' and the ERROR caption. SUCCESS needs every step run and none
            // failed.
            var msg = $"{job}: {done - errors} of {count} done, {errors} errors{(done < count ? ", cancelled" : "")}\r\n" +
                $"Duration:\t{sw.ElapsedMilliseconds} ms\r\n\r\n" + report;
            InfoBox.ShowInfo(this, msg, errors == 0 && done == count ? "SUCCESS" : "ERROR");
        }

        // Advanced
        void txtReadPartPos_Validating(object sender, CancelEventArgs e)
        {
            // A negative result from ReadFileSize marks the text as invalid and keeps focus in the
            // box.
            e.Cancel = this.ReadFileSize(this.txtReadPartPos.Text) < 0;
        }

        void txtReadPartLen_Validating(object sender, CancelEventArgs e)
        {
            // The part requests take the length as an int.
            var len = this.ReadFileSize(this.txtReadPartLen.Text);
            e.Cancel = len < 0 || len > int.MaxValue;
        }

        async void btnReadPart_Click(object sender, EventArgs e)
        {
            // Download Part makes one DownloadPart call with the finish flag set and returns that
            // part's bytes.
            await ReadPart("Download Part", async (hs, pos, len) =>
            {
                if (hs.IsWcf)
                {
                    var rr = GetFileRequest(out bool bySharedId);
                    var part = (await Task.Run(() => hs.Wcf.DownloadPartAsync(GetDownloadPartRequest(rr, pos, len, true)))).DownloadPartResult;
                    // WCF part results carry only a name and a size, so those two lines follow the
                    // id.
                    return (DumpFileInfo(bySharedId, rr) + $"Name:    \t{part.Name}\r\nSize:    \t{part.Size}\r\n", part.DataPart);
                }
                else // gRPC
                {
                    var rr = GetFileRequestGrpc(out bool bySharedId);
                    var part = await hs.Grpc.DownloadPart(GetDownloadPartRequest(rr, pos, len, true));
                    return (DumpFileInfo(bySharedId, rr, part.Metadata), part.DataPart);
                }
            });
        }

        async void btn_ReadRange_Click(object sender, EventArgs e)
        {
            await ReadPart("Read Range", async (hs, pos, len) =>
            {
                // The range's bytes are collected in memory, whichever protocol delivers them.
                var mem = new MemoryStream();
                if (hs.IsWcf)
                {
                    var rr = GetFileRequest(out bool bySharedId);
                    var res = await Task.Run(() => hs.Wcf.ReadFileRangeAsync(GetFileRangeRequest(rr, pos, len)));
                    using (res.Data)
                        await res.Data.CopyToAsync(mem);
                    return (DumpFileInfo(bySharedId, rr) + $"Name:    \t{res.Name}\r\nSize:    \t{res.Size}\r\n", mem.ToArray());
                }
                else // gRPC
                {
                    var rr = GetFileRequestGrpc(out bool bySharedId);
                    HybridStore.API.gRPC.HsFileMetadata? info = null;
                    // gRPC sends the range as a stream of messages. The metadata comes from the
                    // first message that carries it, and each message's data is appended in order.
                    await foreach (var res in hs.Grpc.ReadFileRange(GetFileRangeRequest(rr, pos, len)))
                    {
                        info ??= res.Metadata;
                        var data = res.Data.ToArray();
                        mem.Write(data, 0, data.Length);
                    }
                    return (DumpFileInfo(bySharedId, rr, info), mem.ToArray());
                }
            });
        }

        /// <summary>
        /// Reads Length bytes from Position of the file in the HsFileId box and shows them as
        /// hex, or as text with Show Ascii.
        /// </summary>
        async Task ReadPart(string job, Func<HsConnection, long, int, Task<(string, byte[]?)>> read)
        {
            using var afe = new AutoFormEnable(this);
            try
            {
                var hs = ConnectAny();
                var pos = ReadFileSize(txtReadPartPos.Text);
                var len = ReadFileSize(txtReadPartLen.Text);
                // Checked again before the call. The length must also fit the int that the part
                // requests take.
                if (pos < 0 || len < 0 || len > int.MaxValue)
                    throw new Exception("The position or length is not valid!");

                var sw = Stopwatch.StartNew();
                var (info, data) = await read(hs, pos, (int)len);
                sw.Stop();
                // A null part is shown as zero bytes.
                data ??= new byte[0];

                // Hex mode prints 16 bytes a line, each line starting with its file offset in 8
                // hex digits. Example: pos 100 with 20 bytes gives (20+15)/16 = 2 lines, starting
                // at 00000064 and 00000074.
                string dump;
                // Show Ascii keeps printable ASCII plus CR, LF and tab, and turns every other byte
                // into '.'.
                if (chkReadPartAscii.Checked)
                    dump = new string(data.Select(b => b >= 0x20 && b < 0x7f || b == '\r' || b == '\n' || b == '\t' ? (char)b : '.').ToArray());
                else
                    dump = string.Join("\r\n", Enumerable.Range(0, (data.Length + 15) / 16)
                        .Select(l => $"{pos + l * 16:X8}  " + string.Join(" ", data.Skip(l * 16).Take(16).Select(b => b.ToString("X2")))));

                // Length shows how many bytes were actually received, which can differ from the
                // length asked for.
                var msg = $"Success, {job}!\r\n\r\n{info}Position:\t{pos}\r\nLength:  \t{data.Length}\r\nDuration:\t{sw.ElapsedMilliseconds} ms\r\n\r\n{dump}";
                InfoBox.ShowInfo(this, msg, "SUCCESS");
            }
            catch (Exception ex)
            {
                InfoBox.ShowInfo(this, $"Error during {job}!\r\n\r\n" + DumpError(ex), "ERROR");
            }
        }

        /// <summary>
        /// Decrypts a file as an encrypting location stored it (AES or AESWithSalt) with the
        /// location's key, into the Save Dir, and reports the MD5 of the result.
        /// </summary>
        void btnDecrypt_Click(object sender, EventArgs e)
        {
            try
            {
                var file = CleanPathFromTextBox(txtDecryptFile);
                // The decrypted copy goes into the save directory, named after the source plus
                // '.decrypted'. FileMode.Create overwrites any earlier copy.
                var target = Path.Combine(GetSaveDirectory(), Path.GetFileName(file) + ".decrypted");
                using (var source = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                using (var plain = LocationCrypto.CreateReadStream(txtDecryptKey.Text, source))
                using (var fs = new FileStream(target, FileMode.Create, FileAccess.Write))
                    plain.CopyTo(fs);

                // Set so that Open in the save folder selects the decrypted file.
                lastSavedFile = target;
                // The result is reopened after the writing streams are disposed, so its length and
                // hash cover the complete file.
                using var result = new FileStream(target, FileMode.Open, FileAccess.Read, FileShare.Read);
                InfoBox.ShowInfo(this, $"Success, the file was decrypted!\r\n\r\nSize:\t{result.Length}\r\nMd5: \t{CreateHash(result)}\r\n\r\nFile was saved here:\r\n{target}", "SUCCESS");
            }
            catch (Exception ex)
            {
                InfoBox.ShowInfo(this, "Error during decrypt!\r\n\r\n" + DumpError(ex), "ERROR");
            }
        }

        void btnDecryptFile_Click(object sender, EventArgs e)
        {
            SelectFileDlg(this, txtDecryptFile, null);
        }

        void btn_MD5_File_Click(object sender, EventArgs e)
        {
            SelectFileDlg(this, txtMD5_Path, null);
        }

        void btnM5D_Create_Click(object sender, EventArgs e)
        {
            try
            {
                using var fs = new FileStream(CleanPathFromTextBox(txtMD5_Path), FileMode.Open, FileAccess.Read, FileShare.Read);
                // The hash goes into the MD5 value box. Open or read errors are shown through
                // DumpError.
                txtMD5_Value.Text = CreateHash(fs);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, DumpError(ex), "Error creating the MD5", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// The MD5 of every file in the folder of the path box (or of the file's folder), one
        /// "checksum  name" line each.
        /// </summary>
        void btnM5D_CreateMulti_Click(object sender, EventArgs e)
        {
            try
            {
                var path = CleanPathFromTextBox(txtMD5_Path);
                // A path naming a folder is used directly, and a file path uses its folder.
                // Subfolders are not included.
                var folder = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
                var report = new StringBuilder();
                // Files are listed in name order ignoring case, so the report keeps the same order
                // between runs.
                foreach (var file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.InvariantCultureIgnoreCase))
                {
                    using var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read);
                    report.AppendLine(CreateHash(fs) + "  " + Path.GetFileName(file));
                }
                InfoBox.ShowInfo(this, report.ToString(), "MD5 of " + folder);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, DumpError(ex), "Error creating the MD5", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
