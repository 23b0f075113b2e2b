/*
 * Runs the tester's jobs from a filled-in main form and checks both the error dialog and what the
 * form sent. The constructor creates a temporary directory and Dispose deletes it recursively; it
 * holds the id list, the files to write, config files and an encrypted sample. xUnit builds a new
 * class instance for each test, so each test gets its own directory. OpenConnected fills the
 * inputs the jobs read. The WCF tests then search the requests kept by FakeService for the
 * expected action, tenant and value, and the gRPC tests call the private request builders through
 * reflection. Further tests cover base-36 id text, config loading, MD5 checksums, decryption, part
 * validation and settings kept between runs.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using HybridStore.API.Config;
using HybridStore.API.Settings;
using Xunit;

namespace HybridStoreTester.Tests
{
    public class JobTests : IDisposable
    {
        /// <summary>
        /// The field is static, so every test in the class sees the same tenant, and the settings
        /// test can expect it back in a second form. It uses the default dashed format, unlike the
        /// N-format GUIDs in the form tests.
        /// </summary>
        static readonly string Tenant = Guid.NewGuid().ToString();
        readonly string dir = Path.Combine(Path.GetTempPath(), "hs-tester-" + Guid.NewGuid().ToString("N"));

        public JobTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        /// <summary>
        /// Returns a shown main form with every job input set, and the caller disposes it. The id
        /// list name is relative, so the jobs find ids.txt inside the save directory.
        /// </summary>
        TestMainForm OpenConnected(FormDriver driver, string url)
        {
            var form = driver.OpenMainForm();
            FormDriver.Get<TextBox>(form, "txt_Url").Text = url;
            FormDriver.Get<TextBox>(form, "txt_Tenant").Text = Tenant;
            FormDriver.Get<TextBox>(form, "txt_HsFileId").Text = "4711";
            FormDriver.Get<CheckBox>(form, "chk_UseSharedId").Checked = false;
            FormDriver.Get<TextBox>(form, "txt_SchemeId").Text = "3 (Archive)";
            FormDriver.Get<TextBox>(form, "txt_SaveDir").Text = dir;
            FormDriver.Get<TextBox>(form, "txt_MassFile").Text = "ids.txt";
            FormDriver.Get<NumericUpDown>(form, "txt_MassLimit").Value = 2;
            FormDriver.Get<TextBox>(form, "txtReadPartPos").Text = "1 KB";
            FormDriver.Get<TextBox>(form, "txtReadPartLen").Text = "32 KB";
            var picker = FormDriver.Get<DateTimePicker>(form, "date_Retention");
            picker.Checked = true;
            // The date is fixed in UTC and shown in local time, so the Extend case can expect
            // retTime 2031-05-06T12:00:00 in the request whatever the machine's time zone.
            picker.Value = new DateTime(2031, 5, 6, 12, 0, 0, DateTimeKind.Utc).ToLocalTime();
            // the Advanced group is shown with a DEBUG argument
            FormDriver.Get<GroupBox>(form, "groupBoxAdvanced").Visible = true;
            return form;
        }

        /// <summary>
        /// Each row gives the button, the start of the error text, the SOAP action and a piece of
        /// the request body. "1 KB" and "32 KB" from OpenConnected must arrive as offset 1024 and
        /// size 32768. With ids.txt holding 4711, 4712 and 4713 and the mass limit at 2, the mass
        /// jobs try two ids, so a request for 4712 is expected and the dialog reports "0 of 2 done,
        /// 2 errors".
        /// </summary>
        [Theory]
        [InlineData("btn_Delete", "Error during delete!", "IHybridStore/DeleteFile", "<fileId>4711</fileId>")]
        [InlineData("btn_Extend", "Error during extend retention!", "IHybridStore/ChangeRetentionTime", "<retTime>2031-05-06T12:00:00")]
        [InlineData("btn_VerifyFile", "Error, failed to verify hybrid store!", "IHybridStore/VerifyFile", ">4711</")]
        [InlineData("btnReadPart", "Error during Download Part!", "IHybridStore/DownloadPart", "<offset>1024</offset><size>32768</size><finish>true</finish>")]
        [InlineData("btn_ReadRange", "Error during Read Range!", "IHybridStore/ReadFileRange", ">32768</")]
        [InlineData("btn_MassCheck", "Mass Check: 0 of 2 done, 2 errors", "IHybridStore/ReadFile", ">4712</")]
        [InlineData("btn_MassSave", "Mass Save: 0 of 2 done, 2 errors", "IHybridStore/ReadFile", ">4712</")]
        [InlineData("btn_MassVerify", "Mass Full Verify: 0 of 2 done, 2 errors", "IHybridStore/VerifyFile", ">4712</")]
        [InlineData("btn_MassWrite", "Mass Write: 0 of 2 done, 2 errors", "IHybridStore/WriteFile", ">Testfile.txt</")]
        [InlineData("btnMassWriteList", "Write List of Files: 0 of 2 done, 2 errors", "IHybridStore/WriteFile", ">a.txt</")]
        [InlineData("btnMassWriteImport", "Write Import File: 0 of 2 done, 2 errors", "IHybridStore/WriteFile", ">b.txt</")]
        public void WcfJobSendsTheFormValuesAndShowsAFailedCallAsError(string button, string error, string action, string value)
        {
            // service.Url is the address the form is pointed at, and service.Requests is searched
            // after the click. The service is disposed at the end of the test, after the form.
            using var service = new FakeService();
            File.WriteAllText(Path.Combine(dir, "ids.txt"), "4711\r\n4712\r\n4713\r\n");
            File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
            // import.lst names one plain path and one quoted path, and the b.txt row expects that
            // quoted line to reach the write request as b.txt.
            File.WriteAllText(Path.Combine(dir, "import.lst"), $"{dir}/a.txt\r\n\"{dir}/b.txt\"\r\n");
            FormDriver.Run(driver =>
            {
                // the list and import jobs choose their files in a file dialog
                driver.FilesToOpen = button == "btnMassWriteList" ? new[] { $"{dir}/a.txt", $"{dir}/b.txt" } : new[] { $"{dir}/import.lst" };
                using var form = OpenConnected(driver, service.Url);
                var dialog = driver.ClickAndWaitForDialog(form, () => FormDriver.Get<Button>(form, button).PerformClick());

                Assert.Equal("ERROR", dialog.Caption);
                Assert.StartsWith(error, dialog.Text);
                Assert.Contains(service.Requests, r => r.Contains(action) && r.Contains(Tenant) && r.Contains(value));
            });
            // a failed write adds no id to the list
            Assert.Equal("4711\r\n4712\r\n4713\r\n", File.ReadAllText(Path.Combine(dir, "ids.txt")));
        }

        [Theory]
        [InlineData("btn_Delete", "Error during delete!")]
        [InlineData("btn_Extend", "Error during extend retention!")]
        [InlineData("btnReadPart", "Error during Download Part!")]
        [InlineData("btn_ReadRange", "Error during Read Range!")]
        public void GrpcJobShowsAFailedCallAsError(string button, string error)
        {
            FormDriver.Run(driver =>
            {
                // No service listens on the free port, so each gRPC call fails. chk_UseGrpc is set
                // here because OpenConnected does not touch it.
                using var form = OpenConnected(driver, $"https://127.0.0.1:{FakeService.FreePort()}/HybridStore");
                FormDriver.Get<CheckBox>(form, "chk_UseGrpc").Checked = true;
                var dialog = driver.ClickAndWaitForDialog(form, () => FormDriver.Get<Button>(form, button).PerformClick());

                Assert.Equal("ERROR", dialog.Caption);
                Assert.StartsWith(error, dialog.Text);
            });
        }

        [Fact]
        public void GrpcPartAndRangeRequestsCarryTheFormValues()
        {
            FormDriver.Run(driver =>
            {
                using var form = OpenConnected(driver, "https://127.0.0.1:1/HybridStore");
                // "_00000z" is read as base 36 with z = 35, so the request id must be 35.
                FormDriver.Get<TextBox>(form, "txt_HsFileId").Text = "_00000z";
                // clientId is a private field that the assertions below expect in each request's
                // ClientId, so it is set to the tenant GUID through reflection.
                form.GetType().GetField("clientId", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(form, new Guid(Tenant));

                // GetFileRequestGrpc takes one bool by reference, and Invoke writes the final
                // value back into args. For this id, with chk_UseSharedId off, the test expects
                // that value to be true and Flags to be 1.
                var args = new object[] { false };
                var read = (HybridStore.API.gRPC.HsReadRequest)FormDriver.Call(form, "GetFileRequestGrpc", args);
                Assert.Equal(35L, read.Id);
                Assert.Equal(1, read.Flags);
                Assert.True((bool)args[0]);

                // The overloads are picked by exact parameter types: (HsReadRequest, long, int,
                // bool) for a part and (HsReadRequest, long, int) for a range. The values 1024 and
                // 32768 match the form's "1 KB" and "32 KB".
                var part = (HybridStore.API.gRPC.DownloadPartRequest)form.GetType().GetMethod("GetDownloadPartRequest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                    new[] { typeof(HybridStore.API.gRPC.HsReadRequest), typeof(long), typeof(int), typeof(bool) }, null).Invoke(form, new object[] { read, 1024L, 32768, true });
                Assert.Equal((new Guid(Tenant), 35L, 1, 1024L, 32768, true), (part.ClientId, part.Id, part.Flags, part.Offset, part.Size, part.Finish));

                var range = (HybridStore.API.gRPC.HsReadRangeRequest)form.GetType().GetMethod("GetFileRangeRequest", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null,
                    new[] { typeof(HybridStore.API.gRPC.HsReadRequest), typeof(long), typeof(int) }, null).Invoke(form, new object[] { read, 1024L, 32768 });
                // The range request keeps the id and flags of the read request and carries the int
                // length 32768 as a long Length.
                Assert.Equal((new Guid(Tenant), 35L, 1, 1024L, 32768L), (range.ClientId, range.Id, range.Flags, range.Position, range.Length));
            });
        }

        [Theory]
        [InlineData("doc.v2_a1.pdf")]
        [InlineData(" a1")]
        public void IdTextIsReadAsBase36AfterItsLastUnderscore(string text)
        {
            FormDriver.Run(driver =>
            {
                using var form = OpenConnected(driver, "https://127.0.0.1:1/HybridStore");
                var box = FormDriver.Get<TextBox>(form, "txt_HsFileId");
                box.Text = text;

                var read = (HybridStore.API.gRPC.HsReadRequest)FormDriver.Call(form, "GetFileRequestGrpc", new object[] { false });
                // Only the id after the last underscore counts, without the extension, and leading
                // blanks are dropped, so both texts yield "a1" = 10 × 36 + 1 = 361. The box is
                // then rewritten as "_0000a1", an underscore plus the id padded to six base-36
                // digits.
                Assert.Equal((361L, "_0000a1"), (read.Id, box.Text));
            });
        }

        [Theory]
        [InlineData(".json")]
        [InlineData(".config")]
        public void LoadedConfigFileFillsTheTenantList(string extension)
        {
            // The same settings are written as JSON through SettingsLoader or as a .config file
            // through PamConfigLoader, so LoadConfigFile is exercised with both file kinds.
            var file = Path.Combine(dir, "HybridStoreSv" + extension);
            var settings = new HybridStoreSettings();
            var tenant = new HybridStore.API.Settings.HybridStoreInstance { Id = Guid.NewGuid(), Name = "t1", DbScheme = "hs", DbConnectionString = "db" };
            var user = Guid.NewGuid();
            // The tenant gets one user with Write rights, and the dialog must list that user next
            // to an Admin row with an empty user column.
            tenant.Users.Add(new HybridStore.API.Settings.HybridStoreUser { Guid = user, Rights = HybridStoreRights.Write });
            settings.Add(tenant);
            if (extension == ".json")
            {
                new SettingsLoader<HybridStoreSettings>().ModifySettings(file, HybridStoreSettings.SectionPath, s => { s.MergeToSettings(settings); return true; });
            }
            else
            {
                var loader = new Pam.Config.PamConfigLoader<HybridStore.API.Config.HybridStoreConfig>();
                loader.Load(file, true).MergeToConfig(settings);
                loader.Save();
            }

            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                FormDriver.Call(form, "LoadConfigFile", file);
                var dialog = driver.ClickAndWaitForDialog(form, () => FormDriver.Get<Button>(form, "btnShowTenant").PerformClick());

                Assert.Equal("Select Tenant and User", dialog.Caption);
                // Dialog rows are tab-separated: tenant name, tenant id in N format, user id
                // (empty on the Admin row) and the rights.
                Assert.Contains($"t1\t{tenant.Id:N}\t\tAdmin", dialog.Text);
                Assert.Contains($"t1\t{tenant.Id:N}\t{user:N}\tWrite", dialog.Text);
            });
        }

        [Fact]
        public void IdFileClearEmptiesTheListInTheSaveDir()
        {
            var ids = Path.Combine(dir, "ids.txt");
            File.WriteAllText(ids, "4711\r\n");
            FormDriver.Run(driver =>
            {
                using var form = OpenConnected(driver, "net.tcp://127.0.0.1:1/HybridStore");
                FormDriver.Get<Button>(form, "btn_MassFileClear").PerformClick();
            });
            // The list must be emptied, not deleted, since ReadAllText on a missing file throws
            // instead of returning "".
            Assert.Equal("", File.ReadAllText(ids));
        }

        [Fact]
        public void ChecksumOfOneFileAndOfAFolder()
        {
            File.WriteAllText(Path.Combine(dir, "a.txt"), "abc");
            File.WriteAllText(Path.Combine(dir, "b.txt"), "");
            FormDriver.Run(driver =>
            {
                using var form = OpenConnected(driver, "net.tcp://127.0.0.1:1/HybridStore");
                // The path is wrapped in double quotes, which the handler must remove before it
                // reads the file.
                FormDriver.Get<TextBox>(form, "txtMD5_Path").Text = "\"" + Path.Combine(dir, "a.txt") + "\"";
                FormDriver.Call(form, "btnM5D_Create_Click", form, EventArgs.Empty);
                // The expected values are the standard MD5 digests of "abc" and, below, of an
                // empty file; the case of the hex text is ignored.
                Assert.Equal("900150983cd24fb0d6963f7d28e17f72", FormDriver.Get<TextBox>(form, "txtMD5_Value").Text, ignoreCase: true);

                // The multi handler works from the same path text and must list the files of that
                // folder, here a.txt and b.txt. Each line is lower-cased and trimmed and reads as
                // the digest, two spaces and the file name.
                var dialog = driver.ClickAndWaitForDialog(form, () => FormDriver.Call(form, "btnM5D_CreateMulti_Click", form, EventArgs.Empty));
                var lines = dialog.Text.ToLowerInvariant().Split('\n').Select(l => l.Trim()).ToArray();
                Assert.Contains("900150983cd24fb0d6963f7d28e17f72  a.txt", lines);
                Assert.Contains("d41d8cd98f00b204e9800998ecf8427e  b.txt", lines);
            });
        }

        [Fact]
        public void DecryptReadsWhatAnEncryptingLocationStored()
        {
            var plain = Encoding.ASCII.GetBytes("TESTDATA stored encrypted");
            var salt = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray();
            var stored = Path.Combine(dir, "0001.bin");
            // The file is a leading byte 1, then the 16 salt bytes 1 to 16, then the AES
            // ciphertext. Key and IV are the first 32 and the next 16 bytes of PBKDF2 with SHA-256
            // and 10000 iterations over the passphrase and salt, so reading them in the other
            // order gives different values.
            using (var derive = new Rfc2898DeriveBytes("location key", salt, 10000, HashAlgorithmName.SHA256))
            using (var aes = Aes.Create())
            {
                aes.Key = derive.GetBytes(32);
                aes.IV = derive.GetBytes(16);
                using var fs = File.Create(stored);
                fs.WriteByte(1);
                fs.Write(salt, 0, salt.Length);
                // The using declarations dispose crypto before fs, so the final padded block is
                // written before the file closes, and both are closed before the form opens the
                // file.
                using var crypto = new CryptoStream(fs, aes.CreateEncryptor(), CryptoStreamMode.Write);
                crypto.Write(plain, 0, plain.Length);
            }

            FormDriver.Run(driver =>
            {
                using var form = OpenConnected(driver, "net.tcp://127.0.0.1:1/HybridStore");
                FormDriver.Get<TabControl>(form, "tabAdvanced").SelectedIndex = 1;
                FormDriver.Get<TextBox>(form, "txtDecryptFile").Text = stored;
                FormDriver.Get<TextBox>(form, "txtDecryptKey").Text = "location key";
                var dialog = driver.ClickAndWaitForDialog(form, () => FormDriver.Get<Button>(form, "btnDecrypt").PerformClick());
                Assert.Equal("SUCCESS", dialog.Caption);
                // On success the plain text is written beside the source under the same name with
                // ".decrypted" appended.
                Assert.Equal(plain, File.ReadAllBytes(stored + ".decrypted"));

                // The same file with another passphrase derives other key bytes, and the test
                // expects an ERROR dialog this time.
                FormDriver.Get<TextBox>(form, "txtDecryptKey").Text = "wrong key";
                Assert.Equal("ERROR", driver.ClickAndWaitForDialog(form, () => FormDriver.Get<Button>(form, "btnDecrypt").PerformClick()).Caption);
            });
        }

        [Theory]
        [InlineData("txtReadPartPos_Validating", "3 GB", false)]
        [InlineData("txtReadPartPos_Validating", "x", true)]
        [InlineData("txtReadPartLen_Validating", "1 MB", false)]
        [InlineData("txtReadPartLen_Validating", "3 GB", true)]
        public void PartPositionAndLengthAreValidated(string handler, string text, bool refused)
        {
            // "3 GB" is 3,221,225,472 bytes, above int.MaxValue (2,147,483,647). It is accepted as
            // a position but refused as a length, which matches the long position and int length
            // the part and range builders take.
            FormDriver.Run(driver =>
            {
                using var form = driver.OpenMainForm();
                // The handler name picks the box: the Pos handler reads txtReadPartPos and the
                // other reads txtReadPartLen.
                FormDriver.Get<TextBox>(form, handler.Contains("Pos") ? "txtReadPartPos" : "txtReadPartLen").Text = text;
                var e = new CancelEventArgs();
                FormDriver.Call(form, handler, form, e);
                Assert.Equal(refused, e.Cancel);
            });
        }

        [Fact]
        public void SettingsAreSavedOnCloseAndReadOnStart()
        {
            FormDriver.Run(driver =>
            {
                // This form has no using declaration, since Close is the step expected to save the
                // settings and the form is not used again.
                var form = OpenConnected(driver, "net.tcp://127.0.0.1:1/Saved");
                FormDriver.Get<TextBox>(form, "txt_TimeOut").Text = "5";
                FormDriver.Get<CheckBox>(form, "chk_UseSharedId").Checked = true;
                form.Close();

                // A second main form must start with the values the first one saved, including
                // those set by OpenConnected.
                using var next = driver.OpenMainForm();
                Assert.Equal("net.tcp://127.0.0.1:1/Saved", FormDriver.Get<TextBox>(next, "txt_Url").Text);
                Assert.Equal(Tenant, FormDriver.Get<TextBox>(next, "txt_Tenant").Text);
                Assert.Equal("5", FormDriver.Get<TextBox>(next, "txt_TimeOut").Text);
                Assert.Equal("4711", FormDriver.Get<TextBox>(next, "txt_HsFileId").Text);
                Assert.True(FormDriver.Get<CheckBox>(next, "chk_UseSharedId").Checked);
                Assert.Equal(dir, FormDriver.Get<TextBox>(next, "txt_SaveDir").Text);
                Assert.Equal(2, FormDriver.Get<NumericUpDown>(next, "txt_MassLimit").Value);
            });
        }
    }
}
