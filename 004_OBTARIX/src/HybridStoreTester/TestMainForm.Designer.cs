using System;
using System.Windows.Forms;

namespace HybridStoreTester
{
    public partial class TestMainForm : Form
    {
        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TestMainForm));
            this.label1 = new System.Windows.Forms.Label();
            this.txt_Url = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txt_Tenant = new System.Windows.Forms.TextBox();
            this.btnShowTenant = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txt_SchemeId = new System.Windows.Forms.TextBox();
            this.btn_ListSchemes = new System.Windows.Forms.Button();
            this.lbl_FileId = new System.Windows.Forms.Label();
            this.txt_HsFileId = new System.Windows.Forms.TextBox();
            this.txt_FileContent = new System.Windows.Forms.TextBox();
            this.rad_ContentUnique = new System.Windows.Forms.RadioButton();
            this.rad_ContentByUser = new System.Windows.Forms.RadioButton();
            this.btnMakeUnique = new System.Windows.Forms.Button();
            this.txt_Size = new System.Windows.Forms.TextBox();
            this.lblContSize = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.date_Retention = new System.Windows.Forms.DateTimePicker();
            this.btn_RetAddMonth = new System.Windows.Forms.Button();
            this.btn_RetAddYear = new System.Windows.Forms.Button();
            this.btn_RetNow = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.rad_ContentByFile = new System.Windows.Forms.RadioButton();
            this.txt_ContentFile = new System.Windows.Forms.TextBox();
            this.btn_ContentFile = new System.Windows.Forms.Button();
            this.btn_Write = new System.Windows.Forms.Button();
            this.btn_Read = new System.Windows.Forms.Button();
            this.txt_Filename = new System.Windows.Forms.TextBox();
            this.lblContFilename = new System.Windows.Forms.Label();
            this.btn_ReadInfo = new System.Windows.Forms.Button();
            this.txt_SaveDir = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.btn_SaveDir = new System.Windows.Forms.Button();
            this.btn_SaveOpen = new System.Windows.Forms.Button();
            this.btn_SaveFile = new System.Windows.Forms.Button();
            this.btn_Duplicate = new System.Windows.Forms.Button();
            this.btn_Delete = new System.Windows.Forms.Button();
            this.btn_Extend = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chk_UseSharedId = new System.Windows.Forms.CheckBox();
            this.btn_VerifyFile = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label14 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.btn_LoadConfig = new System.Windows.Forms.Button();
            this.txt_TimeOut = new System.Windows.Forms.TextBox();
            this.btn_MassWrite = new System.Windows.Forms.Button();
            this.btn_MassCheck = new System.Windows.Forms.Button();
            this.txt_MassFile = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txt_MassLimit = new System.Windows.Forms.NumericUpDown();
            this.btn_MassFileClear = new System.Windows.Forms.Button();
            this.btn_MassFileOpen = new System.Windows.Forms.Button();
            this.btn_MassFileSelect = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnMassWriteImport = new System.Windows.Forms.Button();
            this.btnMassWriteList = new System.Windows.Forms.Button();
            this.btn_MassVerify = new System.Windows.Forms.Button();
            this.btn_MassSave = new System.Windows.Forms.Button();
            this.txtReadPartPos = new System.Windows.Forms.TextBox();
            this.txtReadPartLen = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.btnReadPart = new System.Windows.Forms.Button();
            this.groupBoxAdvanced = new System.Windows.Forms.GroupBox();
            this.tabAdvanced = new System.Windows.Forms.TabControl();
            this.tabPageReadPart = new System.Windows.Forms.TabPage();
            this.btn_ReadRange = new System.Windows.Forms.Button();
            this.chkReadPartAscii = new System.Windows.Forms.CheckBox();
            this.tabPageDecrypt = new System.Windows.Forms.TabPage();
            this.label11 = new System.Windows.Forms.Label();
            this.btnDecrypt = new System.Windows.Forms.Button();
            this.txtDecryptKey = new System.Windows.Forms.TextBox();
            this.btnDecryptFile = new System.Windows.Forms.Button();
            this.label12 = new System.Windows.Forms.Label();
            this.txtDecryptFile = new System.Windows.Forms.TextBox();
            this.tabPageHash = new System.Windows.Forms.TabPage();
            this.txtMD5_Value = new System.Windows.Forms.TextBox();
            this.txtMD5_Path = new System.Windows.Forms.TextBox();
            this.btnM5D_CreateMulti = new System.Windows.Forms.Button();
            this.btnM5D_Create = new System.Windows.Forms.Button();
            this.btn_MD5_File = new System.Windows.Forms.Button();
            this.chk_UseGrpc = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_MassLimit)).BeginInit();
            this.groupBox3.SuspendLayout();
            this.groupBoxAdvanced.SuspendLayout();
            this.tabAdvanced.SuspendLayout();
            this.tabPageReadPart.SuspendLayout();
            this.tabPageDecrypt.SuspendLayout();
            this.tabPageHash.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(28, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "URL";
            // 
            // txt_Url
            // 
            this.txt_Url.Location = new System.Drawing.Point(67, 16);
            this.txt_Url.Name = "txt_Url";
            this.txt_Url.Size = new System.Drawing.Size(277, 23);
            this.txt_Url.TabIndex = 1;
            this.txt_Url.Text = "net.tcp://localhost:822/HybridStore";
            this.txt_Url.TextChanged += new System.EventHandler(this.txt_Url_TextChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(8, 40);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(42, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "Tenant";
            // 
            // txt_Tenant
            // 
            this.txt_Tenant.Location = new System.Drawing.Point(67, 40);
            this.txt_Tenant.Name = "txt_Tenant";
            this.txt_Tenant.Size = new System.Drawing.Size(277, 23);
            this.txt_Tenant.TabIndex = 3;
            this.txt_Tenant.TextChanged += new System.EventHandler(this.txt_Tenant_TextChanged);
            // 
            // btnShowTenant
            // 
            this.btnShowTenant.Location = new System.Drawing.Point(352, 40);
            this.btnShowTenant.Name = "btnShowTenant";
            this.btnShowTenant.Size = new System.Drawing.Size(80, 23);
            this.btnShowTenant.TabIndex = 4;
            this.btnShowTenant.Text = "List Tenants";
            this.btnShowTenant.UseVisualStyleBackColor = true;
            this.btnShowTenant.Click += new System.EventHandler(this.btnShowTenant_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(8, 120);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(49, 15);
            this.label3.TabIndex = 9;
            this.label3.Text = "Scheme";
            // 
            // txt_SchemeId
            // 
            this.txt_SchemeId.Location = new System.Drawing.Point(64, 120);
            this.txt_SchemeId.Name = "txt_SchemeId";
            this.txt_SchemeId.Size = new System.Drawing.Size(269, 23);
            this.txt_SchemeId.TabIndex = 10;
            this.txt_SchemeId.Text = "0";
            // 
            // btn_ListSchemes
            // 
            this.btn_ListSchemes.Location = new System.Drawing.Point(339, 120);
            this.btn_ListSchemes.Name = "btn_ListSchemes";
            this.btn_ListSchemes.Size = new System.Drawing.Size(95, 23);
            this.btn_ListSchemes.TabIndex = 11;
            this.btn_ListSchemes.Text = "List Schemes";
            this.btn_ListSchemes.UseVisualStyleBackColor = true;
            this.btn_ListSchemes.Click += new System.EventHandler(this.btn_ListSchemes_Click);
            // 
            // lbl_FileId
            // 
            this.lbl_FileId.AutoSize = true;
            this.lbl_FileId.Location = new System.Drawing.Point(8, 96);
            this.lbl_FileId.Name = "lbl_FileId";
            this.lbl_FileId.Size = new System.Drawing.Size(49, 15);
            this.lbl_FileId.TabIndex = 7;
            this.lbl_FileId.Text = "HsFileId";
            // 
            // txt_HsFileId
            // 
            this.txt_HsFileId.Location = new System.Drawing.Point(64, 96);
            this.txt_HsFileId.Name = "txt_HsFileId";
            this.txt_HsFileId.Size = new System.Drawing.Size(269, 23);
            this.txt_HsFileId.TabIndex = 8;
            this.txt_HsFileId.TextChanged += new System.EventHandler(this.txt_HsFileId_TextChanged);
            // 
            // txt_FileContent
            // 
            this.txt_FileContent.Location = new System.Drawing.Point(164, 200);
            this.txt_FileContent.Name = "txt_FileContent";
            this.txt_FileContent.Size = new System.Drawing.Size(196, 23);
            this.txt_FileContent.TabIndex = 20;
            // 
            // rad_ContentUnique
            // 
            this.rad_ContentUnique.AutoSize = true;
            this.rad_ContentUnique.Checked = true;
            this.rad_ContentUnique.Location = new System.Drawing.Point(64, 176);
            this.rad_ContentUnique.Name = "rad_ContentUnique";
            this.rad_ContentUnique.Size = new System.Drawing.Size(137, 19);
            this.rad_ContentUnique.TabIndex = 18;
            this.rad_ContentUnique.TabStop = true;
            this.rad_ContentUnique.Text = "Random File Content";
            this.rad_ContentUnique.UseVisualStyleBackColor = true;
            this.rad_ContentUnique.CheckedChanged += new System.EventHandler(this.rad_ContentUnique_CheckedChanged);
            // 
            // rad_ContentByUser
            // 
            this.rad_ContentByUser.AutoSize = true;
            this.rad_ContentByUser.Location = new System.Drawing.Point(64, 200);
            this.rad_ContentByUser.Name = "rad_ContentByUser";
            this.rad_ContentByUser.Size = new System.Drawing.Size(94, 19);
            this.rad_ContentByUser.TabIndex = 19;
            this.rad_ContentByUser.Text = "User Content";
            this.rad_ContentByUser.UseVisualStyleBackColor = true;
            this.rad_ContentByUser.CheckedChanged += new System.EventHandler(this.rad_ContentByUser_CheckedChanged);
            // 
            // btnMakeUnique
            // 
            this.btnMakeUnique.Location = new System.Drawing.Point(368, 200);
            this.btnMakeUnique.Name = "btnMakeUnique";
            this.btnMakeUnique.Size = new System.Drawing.Size(64, 23);
            this.btnMakeUnique.TabIndex = 21;
            this.btnMakeUnique.Text = "Generate";
            this.btnMakeUnique.UseVisualStyleBackColor = true;
            this.btnMakeUnique.Click += new System.EventHandler(this.btnMakeUnique_Click);
            // 
            // txt_Size
            // 
            this.txt_Size.Location = new System.Drawing.Point(96, 248);
            this.txt_Size.Name = "txt_Size";
            this.txt_Size.Size = new System.Drawing.Size(88, 23);
            this.txt_Size.TabIndex = 26;
            this.txt_Size.Text = "32 KB";
            this.txt_Size.Validating += new System.ComponentModel.CancelEventHandler(this.txt_Size_Validating);
            // 
            // lblContSize
            // 
            this.lblContSize.AutoSize = true;
            this.lblContSize.Location = new System.Drawing.Point(64, 248);
            this.lblContSize.Name = "lblContSize";
            this.lblContSize.Size = new System.Drawing.Size(27, 15);
            this.lblContSize.TabIndex = 25;
            this.lblContSize.Text = "Size";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(8, 144);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(58, 15);
            this.label6.TabIndex = 12;
            this.label6.Text = "Retention";
            // 
            // date_Retention
            // 
            this.date_Retention.CustomFormat = "yyyy-MM-dd HH:mm";
            this.date_Retention.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.date_Retention.Location = new System.Drawing.Point(64, 144);
            this.date_Retention.Name = "date_Retention";
            this.date_Retention.ShowCheckBox = true;
            this.date_Retention.Size = new System.Drawing.Size(168, 23);
            this.date_Retention.TabIndex = 13;
            // 
            // btn_RetAddMonth
            // 
            this.btn_RetAddMonth.Location = new System.Drawing.Point(304, 144);
            this.btn_RetAddMonth.Name = "btn_RetAddMonth";
            this.btn_RetAddMonth.Size = new System.Drawing.Size(64, 23);
            this.btn_RetAddMonth.TabIndex = 15;
            this.btn_RetAddMonth.Text = "Month +1";
            this.btn_RetAddMonth.UseVisualStyleBackColor = true;
            this.btn_RetAddMonth.Click += new System.EventHandler(this.btn_RetAddMonth_Click);
            // 
            // btn_RetAddYear
            // 
            this.btn_RetAddYear.Location = new System.Drawing.Point(368, 144);
            this.btn_RetAddYear.Name = "btn_RetAddYear";
            this.btn_RetAddYear.Size = new System.Drawing.Size(64, 23);
            this.btn_RetAddYear.TabIndex = 16;
            this.btn_RetAddYear.Text = "Year +1";
            this.btn_RetAddYear.UseVisualStyleBackColor = true;
            this.btn_RetAddYear.Click += new System.EventHandler(this.btn_RetAddYear_Click);
            // 
            // btn_RetNow
            // 
            this.btn_RetNow.Location = new System.Drawing.Point(240, 144);
            this.btn_RetNow.Name = "btn_RetNow";
            this.btn_RetNow.Size = new System.Drawing.Size(64, 23);
            this.btn_RetNow.TabIndex = 14;
            this.btn_RetNow.Text = "Now";
            this.btn_RetNow.UseVisualStyleBackColor = true;
            this.btn_RetNow.Click += new System.EventHandler(this.btn_RetNow_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(8, 176);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(25, 15);
            this.label7.TabIndex = 17;
            this.label7.Text = "File";
            // 
            // rad_ContentByFile
            // 
            this.rad_ContentByFile.AutoSize = true;
            this.rad_ContentByFile.Location = new System.Drawing.Point(64, 224);
            this.rad_ContentByFile.Name = "rad_ContentByFile";
            this.rad_ContentByFile.Size = new System.Drawing.Size(87, 19);
            this.rad_ContentByFile.TabIndex = 22;
            this.rad_ContentByFile.Text = "Existing File";
            this.rad_ContentByFile.UseVisualStyleBackColor = true;
            this.rad_ContentByFile.CheckedChanged += new System.EventHandler(this.rad_ContentByFile_CheckedChanged);
            // 
            // txt_ContentFile
            // 
            this.txt_ContentFile.Location = new System.Drawing.Point(164, 224);
            this.txt_ContentFile.Name = "txt_ContentFile";
            this.txt_ContentFile.Size = new System.Drawing.Size(196, 23);
            this.txt_ContentFile.TabIndex = 23;
            // 
            // btn_ContentFile
            // 
            this.btn_ContentFile.Location = new System.Drawing.Point(368, 224);
            this.btn_ContentFile.Name = "btn_ContentFile";
            this.btn_ContentFile.Size = new System.Drawing.Size(64, 23);
            this.btn_ContentFile.TabIndex = 24;
            this.btn_ContentFile.Text = "...";
            this.btn_ContentFile.UseVisualStyleBackColor = true;
            this.btn_ContentFile.Click += new System.EventHandler(this.btn_ContentFile_Click);
            // 
            // btn_Write
            // 
            this.btn_Write.Location = new System.Drawing.Point(8, 16);
            this.btn_Write.Name = "btn_Write";
            this.btn_Write.Size = new System.Drawing.Size(136, 24);
            this.btn_Write.TabIndex = 0;
            this.btn_Write.Text = "Write";
            this.btn_Write.UseVisualStyleBackColor = true;
            this.btn_Write.Click += new System.EventHandler(this.btn_Write_Click);
            // 
            // btn_Read
            // 
            this.btn_Read.Location = new System.Drawing.Point(152, 16);
            this.btn_Read.Name = "btn_Read";
            this.btn_Read.Size = new System.Drawing.Size(136, 24);
            this.btn_Read.TabIndex = 1;
            this.btn_Read.Text = "Check File";
            this.btn_Read.UseVisualStyleBackColor = true;
            this.btn_Read.Click += new System.EventHandler(this.btn_Read_Click);
            // 
            // txt_Filename
            // 
            this.txt_Filename.Location = new System.Drawing.Point(248, 248);
            this.txt_Filename.Name = "txt_Filename";
            this.txt_Filename.Size = new System.Drawing.Size(112, 23);
            this.txt_Filename.TabIndex = 28;
            this.txt_Filename.Text = "Testfile.txt";
            this.txt_Filename.Validating += new System.ComponentModel.CancelEventHandler(this.txt_Size_Validating);
            // 
            // lblContFilename
            // 
            this.lblContFilename.AutoSize = true;
            this.lblContFilename.Location = new System.Drawing.Point(192, 248);
            this.lblContFilename.Name = "lblContFilename";
            this.lblContFilename.Size = new System.Drawing.Size(55, 15);
            this.lblContFilename.TabIndex = 27;
            this.lblContFilename.Text = "Filename";
            // 
            // btn_ReadInfo
            // 
            this.btn_ReadInfo.Location = new System.Drawing.Point(152, 64);
            this.btn_ReadInfo.Name = "btn_ReadInfo";
            this.btn_ReadInfo.Size = new System.Drawing.Size(136, 24);
            this.btn_ReadInfo.TabIndex = 3;
            this.btn_ReadInfo.Text = "Read Info";
            this.btn_ReadInfo.UseVisualStyleBackColor = true;
            this.btn_ReadInfo.Click += new System.EventHandler(this.btn_ReadInfo_Click);
            // 
            // txt_SaveDir
            // 
            this.txt_SaveDir.Location = new System.Drawing.Point(64, 288);
            this.txt_SaveDir.Name = "txt_SaveDir";
            this.txt_SaveDir.Size = new System.Drawing.Size(288, 23);
            this.txt_SaveDir.TabIndex = 30;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(8, 288);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(49, 15);
            this.label5.TabIndex = 29;
            this.label5.Text = "Save Dir";
            // 
            // btn_SaveDir
            // 
            this.btn_SaveDir.Location = new System.Drawing.Point(360, 288);
            this.btn_SaveDir.Name = "btn_SaveDir";
            this.btn_SaveDir.Size = new System.Drawing.Size(24, 23);
            this.btn_SaveDir.TabIndex = 31;
            this.btn_SaveDir.Text = "...";
            this.btn_SaveDir.UseVisualStyleBackColor = true;
            this.btn_SaveDir.Click += new System.EventHandler(this.btn_SaveDir_Click);
            // 
            // btn_SaveOpen
            // 
            this.btn_SaveOpen.Location = new System.Drawing.Point(384, 288);
            this.btn_SaveOpen.Name = "btn_SaveOpen";
            this.btn_SaveOpen.Size = new System.Drawing.Size(48, 23);
            this.btn_SaveOpen.TabIndex = 32;
            this.btn_SaveOpen.Text = "Open";
            this.btn_SaveOpen.UseVisualStyleBackColor = true;
            this.btn_SaveOpen.Click += new System.EventHandler(this.btn_SaveOpen_Click);
            // 
            // btn_SaveFile
            // 
            this.btn_SaveFile.Location = new System.Drawing.Point(152, 40);
            this.btn_SaveFile.Name = "btn_SaveFile";
            this.btn_SaveFile.Size = new System.Drawing.Size(136, 24);
            this.btn_SaveFile.TabIndex = 2;
            this.btn_SaveFile.Text = "Save File";
            this.btn_SaveFile.UseVisualStyleBackColor = true;
            this.btn_SaveFile.Click += new System.EventHandler(this.btn_SaveFile_Click);
            // 
            // btn_Duplicate
            // 
            this.btn_Duplicate.Location = new System.Drawing.Point(296, 16);
            this.btn_Duplicate.Name = "btn_Duplicate";
            this.btn_Duplicate.Size = new System.Drawing.Size(136, 24);
            this.btn_Duplicate.TabIndex = 4;
            this.btn_Duplicate.Text = "Duplicate";
            this.btn_Duplicate.UseVisualStyleBackColor = true;
            this.btn_Duplicate.Click += new System.EventHandler(this.btn_Duplicate_Click);
            // 
            // btn_Delete
            // 
            this.btn_Delete.Location = new System.Drawing.Point(296, 40);
            this.btn_Delete.Name = "btn_Delete";
            this.btn_Delete.Size = new System.Drawing.Size(136, 24);
            this.btn_Delete.TabIndex = 5;
            this.btn_Delete.Text = "Delete";
            this.btn_Delete.UseVisualStyleBackColor = true;
            this.btn_Delete.Click += new System.EventHandler(this.btn_Delete_Click);
            // 
            // btn_Extend
            // 
            this.btn_Extend.Location = new System.Drawing.Point(296, 64);
            this.btn_Extend.Name = "btn_Extend";
            this.btn_Extend.Size = new System.Drawing.Size(136, 24);
            this.btn_Extend.TabIndex = 6;
            this.btn_Extend.Text = "Extend Retention";
            this.btn_Extend.UseVisualStyleBackColor = true;
            this.btn_Extend.Click += new System.EventHandler(this.btn_Extend_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chk_UseSharedId);
            this.groupBox1.Controls.Add(this.btn_VerifyFile);
            this.groupBox1.Controls.Add(this.btn_Write);
            this.groupBox1.Controls.Add(this.btn_Extend);
            this.groupBox1.Controls.Add(this.btn_SaveOpen);
            this.groupBox1.Controls.Add(this.date_Retention);
            this.groupBox1.Controls.Add(this.btn_SaveDir);
            this.groupBox1.Controls.Add(this.btn_Read);
            this.groupBox1.Controls.Add(this.txt_SaveDir);
            this.groupBox1.Controls.Add(this.label5);
            this.groupBox1.Controls.Add(this.rad_ContentByFile);
            this.groupBox1.Controls.Add(this.btn_Delete);
            this.groupBox1.Controls.Add(this.rad_ContentByUser);
            this.groupBox1.Controls.Add(this.btn_SaveFile);
            this.groupBox1.Controls.Add(this.rad_ContentUnique);
            this.groupBox1.Controls.Add(this.btn_Duplicate);
            this.groupBox1.Controls.Add(this.btn_RetAddYear);
            this.groupBox1.Controls.Add(this.btn_ReadInfo);
            this.groupBox1.Controls.Add(this.btn_RetNow);
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.btn_RetAddMonth);
            this.groupBox1.Controls.Add(this.lbl_FileId);
            this.groupBox1.Controls.Add(this.label7);
            this.groupBox1.Controls.Add(this.lblContSize);
            this.groupBox1.Controls.Add(this.btn_ContentFile);
            this.groupBox1.Controls.Add(this.lblContFilename);
            this.groupBox1.Controls.Add(this.btnMakeUnique);
            this.groupBox1.Controls.Add(this.label6);
            this.groupBox1.Controls.Add(this.btn_ListSchemes);
            this.groupBox1.Controls.Add(this.txt_SchemeId);
            this.groupBox1.Controls.Add(this.txt_Filename);
            this.groupBox1.Controls.Add(this.txt_HsFileId);
            this.groupBox1.Controls.Add(this.txt_Size);
            this.groupBox1.Controls.Add(this.txt_FileContent);
            this.groupBox1.Controls.Add(this.txt_ContentFile);
            this.groupBox1.Location = new System.Drawing.Point(8, 112);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(440, 320);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Basic Testing";
            // 
            // chk_UseSharedId
            // 
            this.chk_UseSharedId.AutoSize = true;
            this.chk_UseSharedId.Location = new System.Drawing.Point(339, 98);
            this.chk_UseSharedId.Name = "chk_UseSharedId";
            this.chk_UseSharedId.Size = new System.Drawing.Size(72, 19);
            this.chk_UseSharedId.TabIndex = 4;
            this.chk_UseSharedId.Text = "SharedId";
            this.chk_UseSharedId.UseVisualStyleBackColor = true;
            this.chk_UseSharedId.CheckedChanged += new System.EventHandler(this.chk_UseSharedId_CheckedChanged);
            // 
            // btn_VerifyFile
            // 
            this.btn_VerifyFile.Location = new System.Drawing.Point(8, 64);
            this.btn_VerifyFile.Name = "btn_VerifyFile";
            this.btn_VerifyFile.Size = new System.Drawing.Size(136, 24);
            this.btn_VerifyFile.TabIndex = 0;
            this.btn_VerifyFile.Text = "Full Verify ";
            this.btn_VerifyFile.UseVisualStyleBackColor = true;
            this.btn_VerifyFile.Click += new System.EventHandler(this.btn_VerifyFile_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txt_Tenant);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Controls.Add(this.chk_UseGrpc);
            this.groupBox2.Controls.Add(this.label14);
            this.groupBox2.Controls.Add(this.label13);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.txt_Url);
            this.groupBox2.Controls.Add(this.btn_LoadConfig);
            this.groupBox2.Controls.Add(this.btnShowTenant);
            this.groupBox2.Controls.Add(this.txt_TimeOut);
            this.groupBox2.Location = new System.Drawing.Point(8, 8);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(440, 96);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Hybrid Store Instance";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(115, 64);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(50, 15);
            this.label14.TabIndex = 2;
            this.label14.Text = "minutes";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(8, 64);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(58, 15);
            this.label13.TabIndex = 2;
            this.label13.Text = "Time-Out";
            // 
            // btn_LoadConfig
            // 
            this.btn_LoadConfig.Location = new System.Drawing.Point(352, 16);
            this.btn_LoadConfig.Name = "btn_LoadConfig";
            this.btn_LoadConfig.Size = new System.Drawing.Size(80, 23);
            this.btn_LoadConfig.TabIndex = 2;
            this.btn_LoadConfig.Text = "Load Config";
            this.btn_LoadConfig.UseVisualStyleBackColor = true;
            this.btn_LoadConfig.Click += new System.EventHandler(this.btn_LoadConfig_Click);
            // 
            // txt_TimeOut
            // 
            this.txt_TimeOut.Location = new System.Drawing.Point(67, 64);
            this.txt_TimeOut.Name = "txt_TimeOut";
            this.txt_TimeOut.Size = new System.Drawing.Size(48, 23);
            this.txt_TimeOut.TabIndex = 10;
            this.txt_TimeOut.Text = "60";
            this.txt_TimeOut.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // btn_MassWrite
            // 
            this.btn_MassWrite.Location = new System.Drawing.Point(8, 16);
            this.btn_MassWrite.Name = "btn_MassWrite";
            this.btn_MassWrite.Size = new System.Drawing.Size(152, 23);
            this.btn_MassWrite.TabIndex = 0;
            this.btn_MassWrite.Text = "Mass Write";
            this.btn_MassWrite.UseVisualStyleBackColor = true;
            this.btn_MassWrite.Click += new System.EventHandler(this.btn_MassWrite_Click);
            // 
            // btn_MassCheck
            // 
            this.btn_MassCheck.Location = new System.Drawing.Point(160, 16);
            this.btn_MassCheck.Name = "btn_MassCheck";
            this.btn_MassCheck.Size = new System.Drawing.Size(152, 23);
            this.btn_MassCheck.TabIndex = 1;
            this.btn_MassCheck.Text = "Mass Check";
            this.btn_MassCheck.UseVisualStyleBackColor = true;
            this.btn_MassCheck.Click += new System.EventHandler(this.btn_MassCheck_Click);
            // 
            // txt_MassFile
            // 
            this.txt_MassFile.Location = new System.Drawing.Point(69, 104);
            this.txt_MassFile.Name = "txt_MassFile";
            this.txt_MassFile.Size = new System.Drawing.Size(243, 23);
            this.txt_MassFile.TabIndex = 3;
            this.txt_MassFile.Text = "HybridStoreFileIds.txt";
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(8, 104);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(55, 15);
            this.label8.TabIndex = 2;
            this.label8.Text = "Filename";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 160);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(34, 15);
            this.label9.TabIndex = 7;
            this.label9.Text = "Limit";
            // 
            // txt_MassLimit
            // 
            this.txt_MassLimit.Location = new System.Drawing.Point(64, 160);
            this.txt_MassLimit.Maximum = new decimal(new int[] {100000, 0, 0, 0});
            this.txt_MassLimit.Name = "txt_MassLimit";
            this.txt_MassLimit.Size = new System.Drawing.Size(168, 23);
            this.txt_MassLimit.TabIndex = 8;
            this.txt_MassLimit.ThousandsSeparator = true;
            this.txt_MassLimit.Value = new decimal(new int[] {1000, 0, 0, 0});
            // 
            // btn_MassFileClear
            // 
            this.btn_MassFileClear.Location = new System.Drawing.Point(64, 128);
            this.btn_MassFileClear.Name = "btn_MassFileClear";
            this.btn_MassFileClear.Size = new System.Drawing.Size(48, 23);
            this.btn_MassFileClear.TabIndex = 4;
            this.btn_MassFileClear.Text = "Clear";
            this.btn_MassFileClear.UseVisualStyleBackColor = true;
            this.btn_MassFileClear.Click += new System.EventHandler(this.btn_MassFileClear_Click);
            // 
            // btn_MassFileOpen
            // 
            this.btn_MassFileOpen.Location = new System.Drawing.Point(112, 128);
            this.btn_MassFileOpen.Name = "btn_MassFileOpen";
            this.btn_MassFileOpen.Size = new System.Drawing.Size(48, 23);
            this.btn_MassFileOpen.TabIndex = 5;
            this.btn_MassFileOpen.Text = "Open";
            this.btn_MassFileOpen.UseVisualStyleBackColor = true;
            this.btn_MassFileOpen.Click += new System.EventHandler(this.btn_MassFileOpen_Click);
            // 
            // btn_MassFileSelect
            // 
            this.btn_MassFileSelect.Location = new System.Drawing.Point(160, 128);
            this.btn_MassFileSelect.Name = "btn_MassFileSelect";
            this.btn_MassFileSelect.Size = new System.Drawing.Size(48, 23);
            this.btn_MassFileSelect.TabIndex = 6;
            this.btn_MassFileSelect.Text = "...";
            this.btn_MassFileSelect.UseVisualStyleBackColor = true;
            this.btn_MassFileSelect.Click += new System.EventHandler(this.btn_MassFileSelect_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.btnMassWriteImport);
            this.groupBox3.Controls.Add(this.btnMassWriteList);
            this.groupBox3.Controls.Add(this.btn_MassWrite);
            this.groupBox3.Controls.Add(this.btn_MassFileSelect);
            this.groupBox3.Controls.Add(this.btn_MassVerify);
            this.groupBox3.Controls.Add(this.btn_MassSave);
            this.groupBox3.Controls.Add(this.btn_MassCheck);
            this.groupBox3.Controls.Add(this.btn_MassFileOpen);
            this.groupBox3.Controls.Add(this.txt_MassFile);
            this.groupBox3.Controls.Add(this.btn_MassFileClear);
            this.groupBox3.Controls.Add(this.label8);
            this.groupBox3.Controls.Add(this.txt_MassLimit);
            this.groupBox3.Controls.Add(this.label9);
            this.groupBox3.Location = new System.Drawing.Point(456, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(320, 192);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Mass Testing";
            // 
            // btnMassWriteImport
            // 
            this.btnMassWriteImport.Location = new System.Drawing.Point(8, 64);
            this.btnMassWriteImport.Name = "btnMassWriteImport";
            this.btnMassWriteImport.Size = new System.Drawing.Size(152, 23);
            this.btnMassWriteImport.TabIndex = 0;
            this.btnMassWriteImport.Text = "Write Import File";
            this.btnMassWriteImport.UseVisualStyleBackColor = true;
            this.btnMassWriteImport.Click += new System.EventHandler(this.btnMassWriteImport_Click);
            // 
            // btnMassWriteList
            // 
            this.btnMassWriteList.Location = new System.Drawing.Point(8, 40);
            this.btnMassWriteList.Name = "btnMassWriteList";
            this.btnMassWriteList.Size = new System.Drawing.Size(152, 23);
            this.btnMassWriteList.TabIndex = 0;
            this.btnMassWriteList.Text = "Write List of Files";
            this.btnMassWriteList.UseVisualStyleBackColor = true;
            this.btnMassWriteList.Click += new System.EventHandler(this.btn_MassWriteList_Click);
            // 
            // btn_MassVerify
            // 
            this.btn_MassVerify.Location = new System.Drawing.Point(160, 64);
            this.btn_MassVerify.Name = "btn_MassVerify";
            this.btn_MassVerify.Size = new System.Drawing.Size(152, 23);
            this.btn_MassVerify.TabIndex = 1;
            this.btn_MassVerify.Text = "Mass Full Verify";
            this.btn_MassVerify.UseVisualStyleBackColor = true;
            this.btn_MassVerify.Click += new System.EventHandler(this.btn_MassVerify_Click);
            // 
            // btn_MassSave
            // 
            this.btn_MassSave.Location = new System.Drawing.Point(160, 40);
            this.btn_MassSave.Name = "btn_MassSave";
            this.btn_MassSave.Size = new System.Drawing.Size(152, 23);
            this.btn_MassSave.TabIndex = 1;
            this.btn_MassSave.Text = "Mass Save";
            this.btn_MassSave.UseVisualStyleBackColor = true;
            this.btn_MassSave.Click += new System.EventHandler(this.btn_MassSave_Click);
            // 
            // txtReadPartPos
            // 
            this.txtReadPartPos.Location = new System.Drawing.Point(64, 32);
            this.txtReadPartPos.Name = "txtReadPartPos";
            this.txtReadPartPos.Size = new System.Drawing.Size(96, 23);
            this.txtReadPartPos.TabIndex = 26;
            this.txtReadPartPos.Text = "0 KB";
            this.txtReadPartPos.Validating += new System.ComponentModel.CancelEventHandler(this.txtReadPartPos_Validating);
            // 
            // txtReadPartLen
            // 
            this.txtReadPartLen.Location = new System.Drawing.Point(64, 56);
            this.txtReadPartLen.Name = "txtReadPartLen";
            this.txtReadPartLen.Size = new System.Drawing.Size(96, 23);
            this.txtReadPartLen.TabIndex = 26;
            this.txtReadPartLen.Text = "32 KB";
            this.txtReadPartLen.Validating += new System.ComponentModel.CancelEventHandler(this.txtReadPartLen_Validating);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(8, 56);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(44, 15);
            this.label4.TabIndex = 7;
            this.label4.Text = "Length";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(8, 32);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(50, 15);
            this.label10.TabIndex = 7;
            this.label10.Text = "Position";
            // 
            // btnReadPart
            // 
            this.btnReadPart.Location = new System.Drawing.Point(8, 8);
            this.btnReadPart.Name = "btnReadPart";
            this.btnReadPart.Size = new System.Drawing.Size(85, 24);
            this.btnReadPart.TabIndex = 2;
            this.btnReadPart.Text = "Download Part";
            this.btnReadPart.UseVisualStyleBackColor = true;
            this.btnReadPart.Click += new System.EventHandler(this.btnReadPart_Click);
            // 
            // groupBoxAdvanced
            // 
            this.groupBoxAdvanced.Controls.Add(this.tabAdvanced);
            this.groupBoxAdvanced.Location = new System.Drawing.Point(456, 208);
            this.groupBoxAdvanced.Name = "groupBoxAdvanced";
            this.groupBoxAdvanced.Size = new System.Drawing.Size(320, 192);
            this.groupBoxAdvanced.TabIndex = 27;
            this.groupBoxAdvanced.TabStop = false;
            this.groupBoxAdvanced.Text = "Advanced";
            this.groupBoxAdvanced.Visible = false;
            // 
            // tabAdvanced
            // 
            this.tabAdvanced.Controls.Add(this.tabPageReadPart);
            this.tabAdvanced.Controls.Add(this.tabPageDecrypt);
            this.tabAdvanced.Controls.Add(this.tabPageHash);
            this.tabAdvanced.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabAdvanced.Location = new System.Drawing.Point(3, 19);
            this.tabAdvanced.Name = "tabAdvanced";
            this.tabAdvanced.SelectedIndex = 0;
            this.tabAdvanced.Size = new System.Drawing.Size(314, 170);
            this.tabAdvanced.TabIndex = 32;
            // 
            // tabPageReadPart
            // 
            this.tabPageReadPart.BackColor = System.Drawing.Color.Transparent;
            this.tabPageReadPart.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.tabPageReadPart.Controls.Add(this.btn_ReadRange);
            this.tabPageReadPart.Controls.Add(this.btnReadPart);
            this.tabPageReadPart.Controls.Add(this.chkReadPartAscii);
            this.tabPageReadPart.Controls.Add(this.txtReadPartLen);
            this.tabPageReadPart.Controls.Add(this.txtReadPartPos);
            this.tabPageReadPart.Controls.Add(this.label10);
            this.tabPageReadPart.Controls.Add(this.label4);
            this.tabPageReadPart.Location = new System.Drawing.Point(4, 24);
            this.tabPageReadPart.Name = "tabPageReadPart";
            this.tabPageReadPart.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageReadPart.Size = new System.Drawing.Size(306, 142);
            this.tabPageReadPart.TabIndex = 0;
            this.tabPageReadPart.Text = "ReadPart";
            // 
            // btn_ReadRange
            // 
            this.btn_ReadRange.Location = new System.Drawing.Point(99, 8);
            this.btn_ReadRange.Name = "btn_ReadRange";
            this.btn_ReadRange.Size = new System.Drawing.Size(85, 24);
            this.btn_ReadRange.TabIndex = 2;
            this.btn_ReadRange.Text = "Read Range";
            this.btn_ReadRange.UseVisualStyleBackColor = true;
            this.btn_ReadRange.Click += new System.EventHandler(this.btn_ReadRange_Click);
            // 
            // chkReadPartAscii
            // 
            this.chkReadPartAscii.AutoSize = true;
            this.chkReadPartAscii.Location = new System.Drawing.Point(64, 80);
            this.chkReadPartAscii.Name = "chkReadPartAscii";
            this.chkReadPartAscii.Size = new System.Drawing.Size(83, 19);
            this.chkReadPartAscii.TabIndex = 4;
            this.chkReadPartAscii.Text = "Show Ascii";
            this.chkReadPartAscii.UseVisualStyleBackColor = true;
            this.chkReadPartAscii.CheckedChanged += new System.EventHandler(this.chk_UseSharedId_CheckedChanged);
            // 
            // tabPageDecrypt
            // 
            this.tabPageDecrypt.BackColor = System.Drawing.Color.Transparent;
            this.tabPageDecrypt.Controls.Add(this.label11);
            this.tabPageDecrypt.Controls.Add(this.btnDecrypt);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptKey);
            this.tabPageDecrypt.Controls.Add(this.btnDecryptFile);
            this.tabPageDecrypt.Controls.Add(this.label12);
            this.tabPageDecrypt.Controls.Add(this.txtDecryptFile);
            this.tabPageDecrypt.Location = new System.Drawing.Point(4, 24);
            this.tabPageDecrypt.Name = "tabPageDecrypt";
            this.tabPageDecrypt.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDecrypt.Size = new System.Drawing.Size(306, 142);
            this.tabPageDecrypt.TabIndex = 1;
            this.tabPageDecrypt.Text = "Decrypt";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(8, 32);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(26, 15);
            this.label11.TabIndex = 7;
            this.label11.Text = "Key";
            // 
            // btnDecrypt
            // 
            this.btnDecrypt.Location = new System.Drawing.Point(40, 56);
            this.btnDecrypt.Name = "btnDecrypt";
            this.btnDecrypt.Size = new System.Drawing.Size(80, 24);
            this.btnDecrypt.TabIndex = 2;
            this.btnDecrypt.Text = "Decrypt";
            this.btnDecrypt.UseVisualStyleBackColor = true;
            this.btnDecrypt.Click += new System.EventHandler(this.btnDecrypt_Click);
            // 
            // txtDecryptKey
            // 
            this.txtDecryptKey.Location = new System.Drawing.Point(40, 32);
            this.txtDecryptKey.Name = "txtDecryptKey";
            this.txtDecryptKey.PasswordChar = '*';
            this.txtDecryptKey.Size = new System.Drawing.Size(224, 23);
            this.txtDecryptKey.TabIndex = 26;
            // 
            // btnDecryptFile
            // 
            this.btnDecryptFile.Location = new System.Drawing.Point(264, 8);
            this.btnDecryptFile.Name = "btnDecryptFile";
            this.btnDecryptFile.Size = new System.Drawing.Size(24, 23);
            this.btnDecryptFile.TabIndex = 31;
            this.btnDecryptFile.Text = "...";
            this.btnDecryptFile.UseVisualStyleBackColor = true;
            this.btnDecryptFile.Click += new System.EventHandler(this.btnDecryptFile_Click);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(8, 8);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(25, 15);
            this.label12.TabIndex = 7;
            this.label12.Text = "File";
            // 
            // txtDecryptFile
            // 
            this.txtDecryptFile.Location = new System.Drawing.Point(40, 8);
            this.txtDecryptFile.Name = "txtDecryptFile";
            this.txtDecryptFile.Size = new System.Drawing.Size(224, 23);
            this.txtDecryptFile.TabIndex = 26;
            // 
            // tabPageHash
            // 
            this.tabPageHash.BackColor = System.Drawing.Color.Transparent;
            this.tabPageHash.Controls.Add(this.txtMD5_Value);
            this.tabPageHash.Controls.Add(this.txtMD5_Path);
            this.tabPageHash.Controls.Add(this.btnM5D_CreateMulti);
            this.tabPageHash.Controls.Add(this.btnM5D_Create);
            this.tabPageHash.Controls.Add(this.btn_MD5_File);
            this.tabPageHash.Location = new System.Drawing.Point(4, 24);
            this.tabPageHash.Name = "tabPageHash";
            this.tabPageHash.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageHash.Size = new System.Drawing.Size(306, 142);
            this.tabPageHash.TabIndex = 2;
            this.tabPageHash.Text = "Checksum";
            // 
            // txtMD5_Value
            // 
            this.txtMD5_Value.Location = new System.Drawing.Point(8, 64);
            this.txtMD5_Value.Name = "txtMD5_Value";
            this.txtMD5_Value.Size = new System.Drawing.Size(264, 23);
            this.txtMD5_Value.TabIndex = 35;
            // 
            // txtMD5_Path
            // 
            this.txtMD5_Path.Location = new System.Drawing.Point(8, 40);
            this.txtMD5_Path.Name = "txtMD5_Path";
            this.txtMD5_Path.Size = new System.Drawing.Size(264, 23);
            this.txtMD5_Path.TabIndex = 35;
            // 
            // btnM5D_CreateMulti
            // 
            this.btnM5D_CreateMulti.Location = new System.Drawing.Point(8, 96);
            this.btnM5D_CreateMulti.Name = "btnM5D_CreateMulti";
            this.btnM5D_CreateMulti.Size = new System.Drawing.Size(128, 23);
            this.btnM5D_CreateMulti.TabIndex = 34;
            this.btnM5D_CreateMulti.Text = "Create multiple MD5";
            this.btnM5D_CreateMulti.UseVisualStyleBackColor = true;
            this.btnM5D_CreateMulti.Click += new System.EventHandler(this.btnM5D_CreateMulti_Click);
            // 
            // btnM5D_Create
            // 
            this.btnM5D_Create.Location = new System.Drawing.Point(8, 8);
            this.btnM5D_Create.Name = "btnM5D_Create";
            this.btnM5D_Create.Size = new System.Drawing.Size(104, 23);
            this.btnM5D_Create.TabIndex = 34;
            this.btnM5D_Create.Text = "Create Single MD5";
            this.btnM5D_Create.UseVisualStyleBackColor = true;
            this.btnM5D_Create.Click += new System.EventHandler(this.btnM5D_Create_Click);
            // 
            // btn_MD5_File
            // 
            this.btn_MD5_File.Location = new System.Drawing.Point(280, 40);
            this.btn_MD5_File.Name = "btn_MD5_File";
            this.btn_MD5_File.Size = new System.Drawing.Size(24, 23);
            this.btn_MD5_File.TabIndex = 33;
            this.btn_MD5_File.Text = "...";
            this.btn_MD5_File.UseVisualStyleBackColor = true;
            this.btn_MD5_File.Click += new System.EventHandler(this.btn_MD5_File_Click);
            // 
            // chk_UseGrpc
            // 
            this.chk_UseGrpc.AutoSize = true;
            this.chk_UseGrpc.Location = new System.Drawing.Point(181, 66);
            this.chk_UseGrpc.Name = "chk_UseGrpc";
            this.chk_UseGrpc.Size = new System.Drawing.Size(76, 19);
            this.chk_UseGrpc.TabIndex = 4;
            this.chk_UseGrpc.Text = "use gRPC";
            this.chk_UseGrpc.UseVisualStyleBackColor = true;
            this.chk_UseGrpc.CheckedChanged += new System.EventHandler(this.chk_UseSharedId_CheckedChanged);
            // 
            // TestMainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(780, 439);
            this.Controls.Add(this.groupBoxAdvanced);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TestMainForm";
            this.Text = "HybridStore";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TestMainForm_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.TestMainForm_KeyUp);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.TestMainForm_MouseUp);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txt_MassLimit)).EndInit();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupBoxAdvanced.ResumeLayout(false);
            this.tabAdvanced.ResumeLayout(false);
            this.tabPageReadPart.ResumeLayout(false);
            this.tabPageReadPart.PerformLayout();
            this.tabPageDecrypt.ResumeLayout(false);
            this.tabPageDecrypt.PerformLayout();
            this.tabPageHash.ResumeLayout(false);
            this.tabPageHash.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
