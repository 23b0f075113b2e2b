/*
 * A Windows Forms tester for a file store service that talks to it over WCF or gRPC. At
 * construction it fills the inputs from saved settings, then lets command-line switches override
 * them, and may load a config file whose tenants feed the tenant picker. Each connect method
 * checks the URL, timeout and tenant text and stores the parsed tenant in clientId and
 * clientIdStr. Later calls read those fields, so a connect must run before each request. Test
 * content comes from typed text, a disk file or a random stream; each gets an MD5 checksum, and
 * data read back is checked against the expected checksum and size.
 */
using Pam.Config;
using HybridStore.API;
using HybridStore.API.Config;
using HybridStore.API.gRPC;
using HybridStore.API.Settings;
using ProtoBuf.Grpc.Client;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace HybridStoreTester
{
    public partial class TestMainForm : Form
    {
        /// <summary>
        /// Created lazily by the Settings getter. ReadConfig replaces it with the result of
        /// TesterSettings.Read(), which may be null.
        /// </summary>
        private TesterSettings settings;
        private string lastSavedFile;
        /// <summary>
        /// Both are set only when a connect method parses the tenant box successfully. gRPC
        /// requests use the GUID, and WCF requests use the text exactly as typed.
        /// </summary>
        private Guid clientId;
        private string clientIdStr;
        /// <summary>
        /// Set when a scheme is picked in the List Schemes dialog. The box then shows text such as
        /// "7 (Name)" rather than a bare number.
        /// </summary>
        private int schemeId;
        /// <summary>
        /// LoadConfigFile leaves at most one of these two fields non-null. While either is set, the
        /// tenant picker reads tenants from that file instead of the admin service.
        /// </summary>
        private PamConfigLoader<HybridStoreConfig> configFile;
        private HybridStoreSettings settingsFile;

        /// <summary>
        /// The retention date sent for "no retention date" (an unchecked picker).
        /// </summary>
        private static readonly DateTime s_DateForever = RetentionTime.ForeverUtc;

        private System.ComponentModel.IContainer components;
        private Label label1;
        private TextBox txt_Url;
        private Label label2;
        private TextBox txt_Tenant;
        private Button btnShowTenant;
        private Label label3;
        private TextBox txt_SchemeId;
        private Button btn_ListSchemes;
        private Label lbl_FileId;
        private TextBox txt_HsFileId;
        private TextBox txt_FileContent;
        private RadioButton rad_ContentUnique;
        private RadioButton rad_ContentByUser;
        private Button btnMakeUnique;
        private TextBox txt_Size;
        private Label lblContSize;
        private Label label6;
        private DateTimePicker date_Retention;
        private Button btn_RetAddMonth;
        private Button btn_RetAddYear;
        private Button btn_RetNow;
        private Label label7;
        private RadioButton rad_ContentByFile;
        private TextBox txt_ContentFile;
        private Button btn_ContentFile;
        private Button btn_Write;
        private Button btn_Read;
        private TextBox txt_Filename;
        private Label lblContFilename;
        private Button btn_ReadInfo;
        private TextBox txt_SaveDir;
        private Label label5;
        private Button btn_SaveDir;
        private Button btn_SaveOpen;
        private Button btn_SaveFile;
        private Button btn_Duplicate;
        private Button btn_Delete;
        private Button btn_Extend;
        private GroupBox groupBox1;
        private GroupBox groupBox2;
        private Button btn_LoadConfig;
        private Button btn_MassWrite;
        private Button btn_MassCheck;
        private TextBox txt_MassFile;
        private Label label8;
        private Label label9;
        /// <summary>
        /// Filled from saved settings through the UpDownBase overload of Set, which assigns its
        /// Text.
        /// </summary>
        private NumericUpDown txt_MassLimit;
        private Button btn_MassFileClear;
        private Button btn_MassFileOpen;
        private Button btn_MassFileSelect;
        private GroupBox groupBox3;
        private Button btn_MassSave;
        private Button btnMassWriteList;
        private CheckBox chk_UseSharedId;
        private Button btnMassWriteImport;
        private Button btn_VerifyFile;
        private Button btn_MassVerify;
        private TextBox txtReadPartPos;
        private TextBox txtReadPartLen;
        private Label label4;
        private Label label10;
        private Button btnReadPart;
        private GroupBox groupBoxAdvanced;
        private CheckBox chkReadPartAscii;
        private Button btnDecrypt;
        private TextBox txtDecryptFile;
        private TextBox txtDecryptKey;
        private Label label12;
        private Label label11;
        private Button btnDecryptFile;
        private TabControl tabAdvanced;
        private TabPage tabPageReadPart;
        private TabPage tabPageDecrypt;
        private TabPage tabPageHash;
        private TextBox txtMD5_Path;
        private Button btnM5D_CreateMulti;
        private Button btnM5D_Create;
        private Button btn_MD5_File;
        private TextBox txtMD5_Value;
        private Label label14;
        private Label label13;
        private TextBox txt_TimeOut;
        private Button btn_ReadRange;
        /// <summary>
        /// UseGrpc may check or uncheck this box depending on the URL scheme.
        /// </summary>
        private CheckBox chk_UseGrpc;

        /// <summary>
        /// Never returns null: when the field is empty, a fresh default TesterSettings is stored
        /// and returned.
        /// </summary>
        public TesterSettings Settings
        {
            get
            {
                if (settings == null)
                {
                    settings = new TesterSettings();
                }
                return settings;
            }
        }

        public TestMainForm()
        {
            this.InitializeComponent();
            // This runs after InitializeComponent because it reads the radio buttons, which must
            // already exist.
            this.EnableContentControls();

            ToolTip tt = new ToolTip();
            tt.SetToolTip(btnMassWriteList, "Select one or more files which will be archived!");
            tt.SetToolTip(btnMassWriteImport, "Select a file, which contains one or more file to be archived.!");

            string[] args = Environment.GetCommandLineArgs();
            if (args != null)
            {
                // Either "DEBUG" or "/DEBUG", in any case, reveals the advanced group with its
                // read-part, decrypt and hash tabs.
                if (args.Contains("DEBUG", StringComparer.InvariantCultureIgnoreCase) || args.Contains("/DEBUG", StringComparer.InvariantCultureIgnoreCase))
                {
                    this.groupBoxAdvanced.Visible = true;
                }
            }

            string bit = Environment.Is64BitProcess ? "64Bit" : "32Bit";

            Text = "HybridStore Tester - " + AppContext.TargetFrameworkName + " - " + bit;

            // ReadConfig runs last so its values overwrite the designer defaults.
            ReadConfig();
        }

        /// <summary>
        /// A null or empty value keeps the current text, so a settings file with gaps overrides
        /// only the values it contains.
        /// </summary>
        private void Set(TextBox box, string txt)
        {
            if (!string.IsNullOrEmpty(txt))
            {
                box.Text = txt;
            }
        }

        private void Set(UpDownBase box, string txt)
        {
            if (!string.IsNullOrEmpty(txt))
            {
                box.Text = txt;
            }
        }

        /// <summary>
        /// Unlike the text overloads, this always assigns, so a saved false unchecks the box.
        /// </summary>
        private void Set(CheckBox box, bool isSet)
        {
            box.Checked = isSet;
        }

        /// <summary>
        /// Precedence runs from saved settings, to command-line switches, to an optional config
        /// file. Each later source wins for the boxes it sets.
        /// </summary>
        private void ReadConfig()
        {
            string cfgCmd = null;

            string[] args = Environment.GetCommandLineArgs();

            settings = TesterSettings.Read();
            if (settings != null)
            {
                // An exception while applying a saved value skips the remaining assignments. It is
                // swallowed, so construction continues.
                try
                {
                    Set(txt_Tenant, settings.Tenant);
                    Set(txt_Url, settings.Url);
                    Set(txt_TimeOut, settings.TimeOut);
                    Set(txt_SchemeId, settings.SchemeId);

                    Set(txt_HsFileId, settings.HsFileId);
                    Set(chk_UseSharedId, settings.IsSharedId);

                    Set(txt_MassFile, settings.MassFile);
                    Set(txt_MassLimit, settings.MassLimit);

                    Set(txt_SaveDir, settings.SaveDir);
                }
                catch (Exception)
                {
                }
            }

            // The bound is Length - 1 so every switch has a following value. For args {exe,
            // "/Url", "x", "/Scheme"}, the URL becomes "x" and the trailing "/Scheme" is ignored.
            // "/Tenant" and "/User" fill the same box, and the later one wins.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (string.Equals(args[i], "/Url", StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    txt_Url.Text = args[i];
                }
                else if (string.Equals(args[i], "/Tenant", StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    txt_Tenant.Text = args[i];
                }
                else if (string.Equals(args[i], "/User", StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    txt_Tenant.Text = args[i];
                }
                else if (string.Equals(args[i], "/Scheme", StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    txt_SchemeId.Text = args[i];
                }
                else if (string.Equals(args[i], "/Config", StringComparison.CurrentCultureIgnoreCase))
                {
                    i++;
                    cfgCmd = args[i];
                }
            }
            // An exception from LoadConfigFile is not caught here, so it propagates out of the
            // constructor.
            if (!string.IsNullOrEmpty(cfgCmd))
            {
                this.LoadConfigFile(cfgCmd);
            }
        }

        /// <summary>
        /// Loads the tenants that List Tenants shows: a .json file as HybridStoreSettings, any
        /// other file as a .config file with the HybridStoreConfig section.
        /// </summary>
        private void LoadConfigFile(string file)
        {
            // The extension match ignores case, so "tenants.JSON" takes the JSON path. Each branch
            // clears the other field, so only one source is active.
            if (string.Equals(Path.GetExtension(file), ".json", StringComparison.InvariantCultureIgnoreCase))
            {
                this.settingsFile = HybridStoreSettings.CreateFromFile(file);
                this.configFile = null;
            }
            else
            {
                var loader = new PamConfigLoader<HybridStoreConfig>();
                // On a missing section this throws before any assignment, so the previously loaded
                // source stays active.
                if (ConfigFileCheck.LoadAndUpgrade(loader, file, false) == null)
                {
                    throw new Exception("The file has no HybridStoreConfig section (" + file + ")!");
                }
                this.configFile = loader;
                this.settingsFile = null;
            }
        }

        /// <summary>
        /// Only the send timeout is set. Fractional minutes are allowed, so 0.5 gives 30 seconds.
        /// </summary>
        private void SetTimeOut(System.ServiceModel.Channels.Binding binding, double timeOutMin)
        {
            binding.SendTimeout = TimeSpan.FromMinutes(timeOutMin);
        }

        private bool UseGrpc()
        {
            string url = txt_Url.Text ?? string.Empty;
            if (url.StartsWith("grpcs", StringComparison.InvariantCultureIgnoreCase))
            {
                this.chk_UseGrpc.Checked = true;
                return true;
            }

            bool isHttps = url.StartsWith("https", StringComparison.InvariantCultureIgnoreCase);
            if (this.chk_UseGrpc.Checked && !isHttps)
            {
                MessageBox.Show(this, "The gRPC connection is only supported for https!", "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                this.chk_UseGrpc.Checked = false;
                return false;
            }

            return this.chk_UseGrpc.Checked;
        }

        /// <summary>
        /// Builds the WCF client after validating the URL and the timeout. The timeout is parsed
        /// with the current culture's number format. The named-client callback throws, so anything
        /// the factory resolves as a client name is rejected.
        /// </summary>
        private OBTARIX.HybridStoreClient Connect()
        {
            string url = txt_Url.Text;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("The url to HybridStore is empty!");
            }

            double timeOutMin = 0;
            if (!double.TryParse(this.txt_TimeOut.Text, out timeOutMin))
            {
                throw new Exception("The timeout is not a valid number!");
            }

            var client = HybridStoreConnection.CreateClient<OBTARIX.HybridStoreClient>(url, (binding, ep) =>
            {
                this.SetTimeOut(binding, timeOutMin);
                return new OBTARIX.HybridStoreClient(binding, ep);
            },
            (name) =>
            {
                throw new NotSupportedException("Named clients are not supported for the connection (found: " + name + ")!");
            });

            // The tenant is checked after the client is built, which is aborted when the check
            // fails. On success clientId and clientIdStr are set as fields, and later calls use them
            // (the GUID for gRPC, the text for WCF).
            if (string.IsNullOrEmpty(txt_Tenant.Text))
            {
                client.Abort();
                throw new Exception("The tenant for HybridStore is empty!");
            }
            if (!Guid.TryParse(txt_Tenant.Text, out clientId))
            {
                client.Abort();
                throw new Exception("The tenant for HybridStore is not a valid GUID!");
            }
            clientIdStr = txt_Tenant.Text;

            return client;
        }


        /// <summary>
        /// Exactly one of the two client slots is filled. On the gRPC path the channel is handed
        /// over too, so callers can release it with the connection.
        /// </summary>
        private HsConnection ConnectAny()
        {
            if (this.UseGrpc())
            {
                return new HsConnection(null, ConnectGrpc(out var channel), channel);
            }
            else
            {
                return new HsConnection(Connect(), null);
            }
        }

        private HybridStore.API.gRPC.IHybridStore ConnectGrpc(out Grpc.Net.Client.GrpcChannel channel)
        {
            string url = this.txt_Url.Text ?? string.Empty;
            if (string.IsNullOrEmpty(url))
            {
                throw new Exception("The url to HybridStore is empty!");
            }

            double timeOutMin = 0;
            if (!double.TryParse(this.txt_TimeOut.Text, out timeOutMin))
            {
                throw new Exception("The timeout is not a valid number!");
            }

            if (url.StartsWith("grpc", StringComparison.InvariantCultureIgnoreCase))
            {
                url = "http" + url.Substring(4);
            }
            Uri uri = new Uri(url);


            // The channel is assigned inside the argument, so the out parameter is set before the
            // tenant checks. DisposeHttpClient makes the channel own the HttpClient that carries
            // the timeout.
            var client = GrpcClientFactory.CreateGrpcService<HybridStore.API.gRPC.IHybridStore>(channel = Grpc.Net.Client.GrpcChannel.ForAddress(uri.GetLeftPart(System.UriPartial.Authority),
                new Grpc.Net.Client.GrpcChannelOptions()
                { 
                    HttpClient = new System.Net.Http.HttpClient()
                    {
                        Timeout = TimeSpan.FromMinutes(timeOutMin)
                    },
                    DisposeHttpClient = true
                }));

            if (string.IsNullOrEmpty(txt_Tenant.Text))
            {
                // The channel exists before the tenant check, so it is disposed when the check
                // fails.
                channel.Dispose();
                throw new Exception("The tenant for HybridStore is empty!");
            }
            if (!Guid.TryParse(txt_Tenant.Text, out clientId))
            {
                channel.Dispose();
                throw new Exception("The tenant for HybridStore is not a valid GUID!");
            }
            clientIdStr = txt_Tenant.Text;

            return client;
        }

        /// <summary>
        /// The admin URL is derived from the URL box. Unlike Connect, no timeout is applied and no
        /// tenant is checked.
        /// </summary>
        private OBTARIX.HybridStoreConfigClient ConnectAdmin()
        {
            return HybridStoreConnection.CreateClient<OBTARIX.HybridStoreConfigClient>(HybridStoreConnection.CreateAdminUrlOrName(txt_Url.Text), (binding, ep) =>
            {
                return new OBTARIX.HybridStoreConfigClient(binding, ep);
            },
            (name) =>
            {
                throw new NotSupportedException("Named clients are not supported for the admin connection (found: " + name + ")!");
            });
        }

        /// <summary>
        /// Tenants come from the loaded config file, else the JSON settings file, else the admin
        /// service. Each tenant adds one row with an empty user and "Admin" rights, then one row
        /// per user. User sub-items carry the user GUID as their tag while the row carries the
        /// tenant GUID. Whichever GUID the dialog reports as clicked goes into the tenant box in
        /// "N" format (32 hex digits, no hyphens). A non-GUID tag clears the box.
        /// </summary>
        private async void btnShowTenant_Click(object sender, EventArgs e)
        {
            using (AutoFormEnable afe = new AutoFormEnable(this))
            {
                OBTARIX.HybridStoreConfigClient admin = null;
                try
                {
                    var selectForm = new SelectListForm();
                    selectForm.Text = "Select Tenant and User";
                    // The Name column exists only for file sources. In the service branch the
                    // first column holds the tenant id instead.
                    if (this.configFile != null || this.settingsFile != null)
                    {
                        selectForm.ColumnsAdd("Name", 120);
                    }
                    selectForm.ColumnsAdd("Tenant", 210);
                    selectForm.ColumnsAdd("User", 210);
                    selectForm.ColumnsAdd("Rights", 120);

                    if (this.configFile != null)
                    {
                        foreach (var item in this.configFile.PamSection.HybridStoreTenants)
                        {
                            var g = selectForm.AddItem(item.Name, item.Id);
                            var li = g.SubItems.Add(item.Id.ToString("N"));
                            li.Tag = item.Id;
                            li = g.SubItems.Add("");
                            li.Tag = item.Id;
                            li = g.SubItems.Add("Admin");
                            li.Tag = item.Id;
                            foreach (var user in item.Users)
                            {
                                var gi = selectForm.AddItem(item.Name, item.Id);
                                li = gi.SubItems.Add(item.Id.ToString("N"));
                                li.Tag = item.Id;
                                li = gi.SubItems.Add(user.Guid.ToString("N"));
                                li.Tag = user.Guid;
                                li = gi.SubItems.Add(user.Rights.ToString());
                                li.Tag = user.Guid;
                            }
                        }
                    }
                    else if (this.settingsFile != null)
                    {
                        if (this.settingsFile.HybridStoreTenants != null)
                        {
                            foreach (var item in this.settingsFile.HybridStoreTenants)
                            {
                                // A tenant without a name falls back to its id in the default
                                // hyphenated format.
                                var g = selectForm.AddItem(item.Name ?? item.Id.ToString(), item.Id);
                                var li = g.SubItems.Add(item.Id.ToString("N"));
                                li.Tag = item.Id;
                                li = g.SubItems.Add("");
                                li.Tag = item.Id;
                                li = g.SubItems.Add("Admin");
                                li.Tag = item.Id;
                                foreach (var user in item.Users)
                                {
                                    var gi = selectForm.AddItem(item.Name ?? item.Id.ToString(), item.Id);
                                    li = gi.SubItems.Add(item.Id.ToString("N"));
                                    li.Tag = item.Id;
                                    li = gi.SubItems.Add(user.Guid.ToString("N"));
                                    li.Tag = user.Guid;
                                    li = gi.SubItems.Add(user.Rights.ToString());
                                    li.Tag = user.Guid;
                                }
                            }
                        }
                    }
                    else
                    {
                        admin = this.ConnectAdmin();
                        // Task.Run starts the WCF call off the UI thread. The user list is then
                        // fetched once per tenant, one after another.
                        var resp = await Task.Run(() => admin.AdminListTenantsAsync(new OBTARIX.AdminListTenantsRequest()));
                        foreach (var tenant in resp.AdminListTenantsResult)
                        {
                            var userlist = await Task.Run(() => admin.TenantUserListAsync(new OBTARIX.TenantUserListRequest(tenant.AdminId)));

                            var g = selectForm.AddItem(tenant.AdminId.ToString("N"), tenant.AdminId);
                            var li = g.SubItems.Add("");
                            li.Tag = tenant.AdminId;
                            li = g.SubItems.Add("Admin");
                            li.Tag = tenant.AdminId;
                            foreach (var user in userlist.TenantUserListResult)
                            {
                                var gi = selectForm.AddItem(tenant.AdminId.ToString("N"), tenant.AdminId);
                                li = gi.SubItems.Add(user.UserId.ToString("N"));
                                li.Tag = user.UserId;
                                li = gi.SubItems.Add(user.Right.ToString());
                                li.Tag = user.UserId;
                            }
                        }
                    }

                    if (selectForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        txt_Tenant.Text = selectForm.ClickedTag is Guid ? ((Guid)selectForm.ClickedTag).ToString("N") : "";
                    }
                }
                catch (System.Exception ex)
                {
                    string text = "Error reading the tenants from HybridStore!\r\n\r\n" + this.DumpError(ex);
                    MessageBox.Show(this, text, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    // The admin client is created only in the service branch. It is closed or
                    // aborted here even after an error.
                    if (admin != null)
                        HsConnection.CloseOrAbort(admin);
                }
            }
        }

        /// <summary>
        /// The using declaration releases the connection at the end of the try block, before the
        /// catch runs.
        /// </summary>
        private async void btn_ListSchemes_Click(object sender, EventArgs e)
        {
            using (AutoFormEnable afe = new AutoFormEnable(this))
            {
                try
                {
                    var selectForm = new SelectListForm() { Text = "Select Scheme", TextColumnIndex = 1 };
                    selectForm.ColumnsAdd("SchemeId", 60);
                    selectForm.ColumnsAdd("Name", 210);


                    // ConnectAny also sets clientId and clientIdStr, which the two requests below
                    // read.
                    using var hsCon = this.ConnectAny();
                    if (hsCon.IsGrpc)
                    {
                        var client = hsCon.Grpc;
                        var result = await client.ListSchemes(new HsSchemeInfoRequest() { ClientId = clientId });
                        foreach (var item in result.SchemeInfoList)
                        {
                            var g = selectForm.AddItem(item.SchemeId.ToString(), item.SchemeId);
                            g.SubItems.Add(item.Name);
                        }
                    }
                    else
                    {
                        var client = hsCon.Wcf;
                        var result = await Task.Run(() => client.ListSchemesAsync(new OBTARIX.ListSchemesRequest(clientIdStr)));
                        foreach (var item in result.ListSchemesResult)
                        {
                            var g = selectForm.AddItem(item.SchemeId.ToString(), item.SchemeId);
                            g.SubItems.Add(item.Name);
                        }
                    }

                    if (selectForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                    {
                        // The tag is the SchemeId stored by AddItem, so the conversion yields that
                        // scheme's number.
                        schemeId = Convert.ToInt32(selectForm.ClickedTag);
                        txt_SchemeId.Text = $"{schemeId} ({selectForm.ClickedText})";
                    }
                }
                catch (System.Exception ex)
                {
                    string text = "Error reading the schemes from HybridStore!\r\n\r\n" + this.DumpError(ex);
                    MessageBox.Show(this, text, "ERROR", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnMakeUnique_Click(object sender, EventArgs e)
        {
            // The content combines local time, process id and tick count. Repeated writes
            // therefore carry different text and get different checksums.
            txt_FileContent.Text = DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "; PID=" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + "; Ticks=" + Environment.TickCount.ToString();
        }

        private void rad_ContentUnique_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableContentControls();
        }

        private void rad_ContentByFile_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableContentControls();
        }

        private void rad_ContentByUser_CheckedChanged(object sender, EventArgs e)
        {
            this.EnableContentControls();
        }

        /// <summary>
        /// Typed-text mode enables the content box and the Make Unique button. File mode enables
        /// the file picker and disables size and name. Random mode (neither checked) enables only
        /// size and name. Text mode keeps size and name enabled because text data uses both.
        /// </summary>
        private void EnableContentControls()
        {
            bool user = rad_ContentByUser.Checked;
            bool file = rad_ContentByFile.Checked;

            // User sample
            this.btnMakeUnique.Enabled = user;
            this.txt_FileContent.Enabled = user;

            // File sample
            this.btn_ContentFile.Enabled = file;
            this.txt_ContentFile.Enabled = file;

            // Random sample
            this.txt_Size.Enabled = !file;
            this.txt_Filename.Enabled = !file;

            this.lblContSize.Enabled = !file;
            this.lblContFilename.Enabled = !file;
        }

        /// <summary>
        /// Converts text with an optional binary unit to bytes: "10 MB" gives 10 × 1048576 =
        /// 10485760, "2k" gives 2048 and "512" gives 512. Unparsable text such as "abc" or "1.5M"
        /// returns -1.
        /// </summary>
        private long ReadFileSize(string txt)
        {
            long factor = 1L;
            txt = txt.Trim();

            // The order matters because the first matching suffix wins. "GB" must precede "G", and
            // "B" comes last since "1GB" also ends with "B".
            foreach (var item in new[] {
                new Tuple<string, long>("GB", 0x40000000L),
                new Tuple<string, long>("G", 0x40000000L),
                new Tuple<string, long>("MB", 0x100000L),
                new Tuple<string, long>("M", 0x100000L),
                new Tuple<string, long>("KB", 0x400L),
                new Tuple<string, long>( "K", 0x400L),
                new Tuple<string, long>("B", 1L),
            })
            {
                if (txt.EndsWith(item.Item1, StringComparison.InvariantCultureIgnoreCase))
                {
                    factor = item.Item2;
                    txt = txt.Substring(0, txt.Length - item.Item1.Length).Trim();
                    break;
                }
            }

            long result = 0;
            if (Int64.TryParse(txt, out result))
            {
                result *= factor;
                return result;
            }
            else
            {
                return -1;
            }
        }

        private void txt_Size_Validating(object sender, CancelEventArgs e)
        {
            // Cancelling keeps focus in the size box until its text parses to a non-negative
            // value. A negative number such as "-5" is rejected as well.
            e.Cancel = this.ReadFileSize(this.txt_Size.Text) < 0;
        }

        /// <summary>
        /// The stream must be seekable. It is rewound before hashing and again afterwards so the
        /// request sends it from the start.
        /// </summary>
        private static string CreateHash(Stream stream)
        {
            var md5 = MD5.Create();
            stream.Position = 0;
            byte[] hash = md5.ComputeHash(stream);
            stream.Position = 0;
            return ChaosStream.ToHexString(hash);
        }

        /// <summary>
        /// Reads in 32 KB chunks, feeding each chunk to MD5 and, when a save directory is given, to
        /// a file. The checksum comparison ignores case. A checksum or size mismatch throws a
        /// FaultException with CheckSumError and the readFile operation. The method returns the
        /// saved path, or null when nothing was saved.
        /// </summary>
        private async Task<string> ReadStream(Stream stream, string expectedCheckSum, long expectedSize, string name, string saveHere, long fileidToAppend = 0L)
        {
            string filePath = null;
            if (!string.IsNullOrEmpty(saveHere))
            {
                if(fileidToAppend > 0)
                {
                    // A file id of 42 makes the saved name "00000042_" followed by the original
                    // name.
                    name = $"{fileidToAppend:00000000}_" + name;
                }
                filePath = Path.Combine(saveHere, name);
            }

            byte[] rbuf = new byte[32768];
            MD5 md5 = MD5.Create();
            int read = 0;
            long totalRead = 0;
            byte[] hash = null;

            // FileMode.Create overwrites any existing file of that name. The file is written
            // completely before the checksum is checked.
            using (var fs = filePath == null ? null : new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                do
                {
                    read = await stream.ReadAsync(rbuf, 0, rbuf.Length);
                    totalRead += read;
                    md5.TransformBlock(rbuf, 0, read, rbuf, 0);
                    if (fs != null)
                    {
                        await fs.WriteAsync(rbuf, 0, read);
                    }
                }
                while (read > 0);
                // The loop ends only after a read of 0 bytes, so the final block is empty and just
                // finishes the hash.
                md5.TransformFinalBlock(rbuf, 0, read);
                hash = md5.Hash;
            }

            var checkSum = ChaosStream.ToHexString(hash);
            if (string.Compare(expectedCheckSum, checkSum, true) != 0 || totalRead != expectedSize)
            {
                throw new FaultException<OBTARIX.HybridStoreFault>(new OBTARIX.HybridStoreFault()
                {
                    ErrorCode = OBTARIX.HybridStoreStatus.CheckSumError,
                    ErrorMessage = string.Format("Invalid data read: \r\nChecksum read:  \t{0}\r\nSize read:      \t{1}\"", checkSum, totalRead),
                    Operation = OBTARIX.HybridStoreOperation.readFile,
                });
            }
            return filePath;
        }

        /// <summary>
        /// Opens the file for shared reading, hashes it and leaves the open stream, rewound, in the
        /// request. Closing it is left to whoever sends the request.
        /// </summary>
        private static void GetData(TestData dataInfo, System.IO.FileInfo file, ref OBTARIX.HsWriteRequest request)
        {
            request.RetentionDate = dataInfo.retention;

            var fs = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            request.Size = file.Length;
            request.Name = file.Name;
            request.CheckSum = CreateHash(fs);
            request.Data = fs;
        }

        /// <summary>
        /// The gRPC metadata has no data field, so the open stream is returned separately. The
        /// metadata object is created when the caller passes null.
        /// </summary>
        private System.IO.FileStream GetData(TestData dataInfo, System.IO.FileInfo file, ref HybridStore.API.gRPC.HsWriteRequestMetadata request)
        {
            var result = new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.Read);
            if (request == null)
            {
                request = new HybridStore.API.gRPC.HsWriteRequestMetadata();
            }
            request.RetentionDate = dataInfo.retention;
            request.Size = file.Length;
            request.Name = file.Name;
            request.CheckSum = CreateHash(result);
            return result;
        }

        /// <summary>
        /// Builds a WCF-style request through the static overload, then copies its metadata into
        /// the gRPC object and returns its data stream.
        /// </summary>
        private Stream GetData(TestData dataInfo, ref HybridStore.API.gRPC.HsWriteRequestMetadata request)
        {
            var r = new OBTARIX.HsWriteRequest();
            GetData(dataInfo, ref r);
            if (request == null)
            {
                request = new HybridStore.API.gRPC.HsWriteRequestMetadata();
            }
            request.RetentionDate = r.RetentionDate;
            request.Size = r.Size;
            request.Name = r.Name;
            request.CheckSum = r.CheckSum;
            return r.Data;
        }

        /// <summary>
        /// Fills the request for one of three kinds of content: generated text, a disk file, or a
        /// random stream.
        /// </summary>
        private static void GetData(TestData dataInfo, ref OBTARIX.HsWriteRequest request)
        {
            request.RetentionDate = dataInfo.retention;
            if (dataInfo.type == TestdataType.Text)
            {
                request.Size = dataInfo.size;
                request.Name = dataInfo.name;
                // This sample line is 46 bytes; with the 6-digit counter, each numbered line is 52
                // bytes.
                var sampleData = System.Text.Encoding.ASCII.GetBytes(" TEST abcdefghijklmnopqrstuvwxyz 01234567890\r\n");
                int rep = sampleData.Length;

                // The first line is the typed content, with "_" and the counter appended when
                // UniqueCounterForText is positive.
                string fileinf = dataInfo.GetFileInfo();
                if (dataInfo.UniqueCounterForText > 0)
                {
                    fileinf += "_" + dataInfo.UniqueCounterForText.ToString();
                }
                var info = System.Text.Encoding.UTF8.GetBytes(fileinf + "\r\n");

                // A size of -1 from invalid size text makes this constructor throw
                // ArgumentOutOfRangeException.
                var mem = new MemoryStream((int)request.Size);
                mem.Position = 0;
                mem.Write(info, 0, info.Length);

                // For size 1000, the loop writes 1000 / 52 = 19 lines (988 bytes) after the header
                // line.
                int count = (int)request.Size / (rep + 6);
                for (int i = 0; i < count; i++)
                {
                    var pos = System.Text.Encoding.ASCII.GetBytes(i.ToString("000000"));
                    mem.Write(pos, 0, pos.Length);
                    mem.Write(sampleData, 0, sampleData.Length);
                }
                // SetLength cuts the stream to exactly the requested size, or pads it with zero
                // bytes when shorter. A 20-byte header plus 988 bytes is cut to 1000.
                mem.SetLength(request.Size);
                request.CheckSum = CreateHash(mem);
                request.Data = mem;
            }
            else if (dataInfo.type == TestdataType.File)
            {
                // The path comes from the TestData's fileInfo. The size is the real file length,
                // which replaces the -1 set for file mode.
                var file = new FileStream(dataInfo.GetFileInfo(), FileMode.Open, FileAccess.Read, FileShare.Read);
                request.Size = file.Length;
                request.Name = Path.GetFileName(dataInfo.fileInfo);
                request.CheckSum = CreateHash(file);
                request.Data = file;
            }
            else
            {
                request.Size = dataInfo.size;
                request.Name = dataInfo.name;
                // The random stream gets a header with the current time and a footer. Its checksum
                // comes from the stream itself, and the size is re-read from its length
                // afterwards.
                var mem = new ChaosStream((int)request.Size, true);
                string txtInfo = "TESTDATA " + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + " \r\n";
                mem.WriteAsciiAtPos(txtInfo, 0);
                mem.WriteAsciiAtEnd("\r\nEND OF TESTDATA");
                mem.Position = 0;

                request.CheckSum = mem.Md5HashString;
                request.Data = mem;
                request.Size = mem.Length;
            }
        }

        /// <summary>
        /// Strips surrounding double quotes, apostrophes, spaces and tabs, so a pasted "C:\a b.txt"
        /// in double quotes becomes C:\a b.txt. When anything was removed, the cleaned text is
        /// written back to the box.
        /// </summary>
        private string CleanPathFromTextBox(TextBox txt)
        {
            string clFile = txt.Text;
            if (string.IsNullOrEmpty(clFile))
            {
                return clFile;
            }
            string dqFile = clFile.Trim(new[] { '"', '\'', ' ', '\t' });
            if (dqFile != clFile)
            {
                txt.Text = dqFile;
            }
            return dqFile;
        }

        /// <summary>
        /// In typed-text mode fileInfo carries the content text, not a path. It still goes through
        /// the path cleaning, so surrounding quotes and spaces in the text are removed.
        /// </summary>
        private TestData GetDataInfo()
        {
            if (rad_ContentByUser.Checked)
            {
                // Unique Textdata
                return new TestData()
                {
                    type = TestdataType.Text,
                    retention = this.GetRetentionDate(),
                    size = this.ReadFileSize(txt_Size.Text),
                    name = txt_Filename.Text,
                    fileInfo = CleanPathFromTextBox(this.txt_FileContent)
                };
            }
            else if (rad_ContentByFile.Checked)
            {
                //just use a file on the disk 
                return new TestData()
                {
                    type = TestdataType.File,
                    retention = this.GetRetentionDate(),
                    size = -1,
                    name = Path.GetFileName(CleanPathFromTextBox(this.txt_ContentFile)),
                    fileInfo = CleanPathFromTextBox(this.txt_ContentFile)
                };
            }
            else
            {
                // Random data (with header & footer) (chaos-stream)
                return new TestData()
                {
                    type = TestdataType.Random,
                    retention = this.GetRetentionDate(),
                    size = this.ReadFileSize(txt_Size.Text),
                    name = txt_Filename.Text,
                    fileInfo = null
                };
            }
        }

        /// <summary>
        /// An unchecked picker means the "no retention" constant. Otherwise the picker's local
        /// value is converted to UTC.
        /// </summary>
        private DateTime GetRetentionDate()
        {
            if (!date_Retention.Checked)
            {
                return s_DateForever;
            }

            return date_Retention.Value.ToUniversalTime();
        }

        /// <summary>
        /// When the picker is unchecked, counting starts from now and the picker is checked.
        /// AddMonths clamps the day, so Jan 31 becomes the last day of February.
        /// </summary>
        private void btn_RetAddMonth_Click(object sender, EventArgs e)
        {
            var cur = date_Retention.Value;
            if (!date_Retention.Checked)
            {
                cur = DateTime.Now;
                date_Retention.Checked = true;
            }
            date_Retention.Value = cur.AddMonths(1);
        }
    }
}
