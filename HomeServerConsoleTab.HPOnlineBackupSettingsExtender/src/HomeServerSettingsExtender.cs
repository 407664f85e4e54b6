/*
 * Provides a tabbed settings page for a home server console where the user enters S3 access keys
 * and a bucket name, picks shares and a start time for scheduled backup, and chooses how restores
 * treat existing files. On Load the page builds one checkbox per server share and then fills every
 * control from a BackupConfigSettings object; the controlsLoaded flag keeps that filling from
 * counting as a user edit. Afterwards, change handlers set valuesChanged, and account edits also
 * set changeinSettings, before asking the console to enable Apply. Commit validates the fields,
 * copies them into the settings object, replaces the scheduled task, saves, and raises the two
 * static callbacks. The backup size of the ticked shares is computed on a BackgroundWorker and
 * shown when it completes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;
using System.IO;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.HomeServer.Controls;
using Microsoft.HomeServer.Extensibility;
using HPControls;
using HPOnlineBackupManager;
using TaskScheduler;
using Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender.Properties;
namespace Microsoft.HomeServer.HomeServerConsoleTab.HPOnlineBackupSettingsExtender
{
	/// <summary>
	/// Signature of the static onConfigure callback, which Commit invokes with true after every
	/// successful save.
	/// </summary>
	public delegate void UpdateOnConfigure(bool enable);
	/// <summary>
	/// Signature of the static changeinBucketName callback, which Commit invokes after a save that
	/// included account-field edits.
	/// </summary>
	public delegate void ChangedBucketChangedStatus();
	/// <summary>
	/// The console reads TabText, TabImage, TabControl and SettingsGuid, and calls GetHelp and
	/// Commit, through the interfaces this control implements.
	/// </summary>
	public class HomeServerSettingsExtender : UserControl, ISettingsTab, IConsoleTab
	{
		/// <summary>
		/// Identifies this settings tab and is returned by SettingsGuid.
		/// </summary>
		public static Guid GUID = new Guid("{A99FEB96-A120-44af-9972-3CB942F521A0}");
		/// <summary>
		/// Separator for the saved share list, used both to join names in SaveScheduleSettings and
		/// to split them in LoadScheduleSettings.
		/// </summary>
		private const string comma = ",";
		/// <summary>
		/// Two-character text, a backslash followed by n, that lblBucketInfo_MouseHover replaces
		/// with a real line break.
		/// </summary>
		private const string bSlashN = "\\n";
		private const string amazonS3Url = "http://www.amazon.com/s3";
		private const string amazonS3GetKeysUrl = "https://aws-portal.amazon.com/gp/aws/developer/account/index.html?action=access-key";
		/// <summary>
		/// Set in the constructor and used to enable Apply and to open links and help pages.
		/// </summary>
		private IConsoleServices iConsoleServices;
		/// <summary>
		/// Dirty flag that Commit requires before it saves anything. Commit clears it in its
		/// finally block.
		/// </summary>
		private bool valuesChanged;
		/// <summary>
		/// Remains null until LoadSettings runs. Commit does nothing while it is null.
		/// </summary>
		private BackupConfigSettings backupConfigSettings;
		/// <summary>
		/// False while Load fills in the controls, so that the change handlers do not treat
		/// programmatic updates as user edits.
		/// </summary>
		private bool controlsLoaded;
		private ToolTip ttBucketInfo;
		private IContainer components;
		private ImageList imageList1;
		/// <summary>
		/// Set only by the key, bucket-name and default-bucket handlers. It decides whether Commit
		/// raises changeinBucketName.
		/// </summary>
		private bool changeinSettings;
		/// <summary>
		/// Static, so a single subscriber list is shared by every instance of this tab.
		/// </summary>
		public static UpdateOnConfigure onConfigure;
		private CustomTabControl settingsTab;
		private TabPage accountsTab;
		private TabPage schTab;
		private TabPage restoreTab;
		/// <summary>
		/// Static callback that Commit raises only after saving account-field changes.
		/// </summary>
		public static ChangedBucketChangedStatus changeinBucketName;
		/// <summary>
		/// A new worker replaces this one on each Backup Size click.
		/// </summary>
		private BackgroundWorker backGroundWorker;
		private QPanel panel4;
		private PictureBox pbAmazonImage;
		private PropertyPageSectionLabel ppsLblAmazonAccountDtls;
		private HPLine hpLine6;
		private CheckBox chkDefaultBucket;
		private TextBox txtBucketName;
		private Label lblBucketName;
		private TextBox txtSecretKey;
		private TextBox txtAccesKey;
		private Label lblSecretKey;
		private Label lblAccessKey;
		private LinkLabel lnkGetAccessKey;
		private LinkLabel lnkAmazonS3;
		private HPLine hpLine2;
		private QPanel qPanel1;
		private QPanel qPanel2;
		private QButton qbClearAll;
		private QButton qbSelectAll;
		private HPLine hpLine4;
		private Label lblBackupSize;
		private QButton qbBackupSize;
		private ComboBox cmbEndFormat;
		private ComboBox cmbEndMM;
		private ComboBox cmbEndHH;
		private ComboBox cmbStartFormat;
		private ComboBox cmbStartMM;
		private ComboBox cmbStartHH;
		private Label lblTimeFormatEnd;
		private Label lblEndat;
		private Label lblTimeFormatStart;
		private Label lblStartat;
		private HPLine hpLine5;
		private FlowLayoutPanel flpSharedFloders;
		private CheckBox chkEnableScheduleBckup;
		private HPLine hpLine3;
		private Label wakeLabel;
		private Label label23;
		private QButton sleepNow;
		private Label label8;
		private Label label3;
		private DateTimePicker dailyWake;
		private DateTimePicker dailySleep;
		private CheckBox cbEnableSleep;
		private HPLine hpLine7;
		private HPRadioButton rdbOverwrite;
		private HPRadioButton rdbKeepExisting;
		private HPLine hpLine1;
		private Label lblBucketInfo;
		/// <summary>
		/// Share names from the last ShowWHSInfo call. It is null until then, which is why
		/// chkEnableScheduleBckup_CheckedChanged checks for null.
		/// </summary>
		private string[] shares;
		/// <summary>
		/// Accepts dot-separated labels made of lowercase letters, digits and inner hyphens. For
		/// example, "my-bucket" matches, while "My-Bucket" and "bucket-" do not.
		/// </summary>
		private readonly Regex bucketNameRegExSubDomain = new Regex("^[a-z0-9]([a-z0-9\\-]*[a-z0-9])?(\\.[a-z0-9]([a-z0-9\\-]*[a-z0-9])?)*$", RegexOptions.CultureInvariant);
		private readonly Regex bucketNameRegExSubDomainBad = new Regex("^[0-9]+\\.[0-9]+\\.[0-9]+\\.[0-9]+$", RegexOptions.CultureInvariant);
		/// <summary>
		/// Only builds the controls and stores the console services. Shares and saved values are
		/// loaded later, by the Load event.
		/// </summary>
		public HomeServerSettingsExtender(int width, int height, IConsoleServices consoleServices)
		{
			this.InitializeComponent();
			this.iConsoleServices = consoleServices;
		}
		/// <summary>
		/// Creates and lays out all three tab pages, taking text, positions and tooltips from the
		/// resource file, and wires the event handlers. Each hour and minute combo is filled with
		/// twelve resource strings. LoadScheduleTime selects items by equal strings, so saved times
		/// must use exactly these item texts.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HomeServerSettingsExtender));
			this.ttBucketInfo = new System.Windows.Forms.ToolTip(this.components);
			this.settingsTab = new Microsoft.HomeServer.Controls.CustomTabControl();
			this.accountsTab = new System.Windows.Forms.TabPage();
			this.panel4 = new Microsoft.HomeServer.Controls.QPanel();
			this.lblBucketInfo = new System.Windows.Forms.Label();
			this.pbAmazonImage = new System.Windows.Forms.PictureBox();
			this.ppsLblAmazonAccountDtls = new Microsoft.HomeServer.Controls.PropertyPageSectionLabel();
			this.hpLine6 = new HPControls.HPLine();
			this.chkDefaultBucket = new System.Windows.Forms.CheckBox();
			this.txtBucketName = new System.Windows.Forms.TextBox();
			this.lblBucketName = new System.Windows.Forms.Label();
			this.txtSecretKey = new System.Windows.Forms.TextBox();
			this.txtAccesKey = new System.Windows.Forms.TextBox();
			this.lblSecretKey = new System.Windows.Forms.Label();
			this.lblAccessKey = new System.Windows.Forms.Label();
			this.lnkGetAccessKey = new System.Windows.Forms.LinkLabel();
			this.lnkAmazonS3 = new System.Windows.Forms.LinkLabel();
			this.hpLine2 = new HPControls.HPLine();
			this.schTab = new System.Windows.Forms.TabPage();
			this.qPanel2 = new Microsoft.HomeServer.Controls.QPanel();
			this.qbClearAll = new Microsoft.HomeServer.Controls.QButton();
			this.qbSelectAll = new Microsoft.HomeServer.Controls.QButton();
			this.hpLine4 = new HPControls.HPLine();
			this.lblBackupSize = new System.Windows.Forms.Label();
			this.qbBackupSize = new Microsoft.HomeServer.Controls.QButton();
			this.cmbEndFormat = new System.Windows.Forms.ComboBox();
			this.cmbEndMM = new System.Windows.Forms.ComboBox();
			this.cmbEndHH = new System.Windows.Forms.ComboBox();
			this.cmbStartFormat = new System.Windows.Forms.ComboBox();
			this.cmbStartMM = new System.Windows.Forms.ComboBox();
			this.cmbStartHH = new System.Windows.Forms.ComboBox();
			this.lblTimeFormatEnd = new System.Windows.Forms.Label();
			this.lblEndat = new System.Windows.Forms.Label();
			this.lblTimeFormatStart = new System.Windows.Forms.Label();
			this.lblStartat = new System.Windows.Forms.Label();
			this.hpLine5 = new HPControls.HPLine();
			this.flpSharedFloders = new System.Windows.Forms.FlowLayoutPanel();
			this.chkEnableScheduleBckup = new System.Windows.Forms.CheckBox();
			this.hpLine3 = new HPControls.HPLine();
			this.restoreTab = new System.Windows.Forms.TabPage();
			this.qPanel1 = new Microsoft.HomeServer.Controls.QPanel();
			this.rdbOverwrite = new HPControls.HPRadioButton();
			this.rdbKeepExisting = new HPControls.HPRadioButton();
			this.hpLine1 = new HPControls.HPLine();
			this.wakeLabel = new System.Windows.Forms.Label();
			this.label23 = new System.Windows.Forms.Label();
			this.sleepNow = new Microsoft.HomeServer.Controls.QButton();
			this.label8 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.dailyWake = new System.Windows.Forms.DateTimePicker();
			this.dailySleep = new System.Windows.Forms.DateTimePicker();
			this.cbEnableSleep = new System.Windows.Forms.CheckBox();
			this.hpLine7 = new HPControls.HPLine();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.settingsTab.SuspendLayout();
			this.accountsTab.SuspendLayout();
			this.panel4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbAmazonImage)).BeginInit();
			this.schTab.SuspendLayout();
			this.qPanel2.SuspendLayout();
			this.restoreTab.SuspendLayout();
			this.qPanel1.SuspendLayout();
			base.SuspendLayout();
			this.ttBucketInfo.AutoPopDelay = 10000;
			this.ttBucketInfo.InitialDelay = 500;
			this.ttBucketInfo.IsBalloon = true;
			this.ttBucketInfo.ReshowDelay = 100;
			this.ttBucketInfo.ShowAlways = true;
			this.ttBucketInfo.ToolTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.settingsTab.AccessibleDescription = null;
			this.settingsTab.AccessibleName = null;
			resources.ApplyResources(this.settingsTab, "settingsTab");
			this.settingsTab.BackgroundImage = null;
			this.settingsTab.Controls.Add(this.accountsTab);
			this.settingsTab.Controls.Add(this.schTab);
			this.settingsTab.Controls.Add(this.restoreTab);
			this.settingsTab.DrawMode = System.Windows.Forms.TabDrawMode.OwnerDrawFixed;
			this.settingsTab.Font = null;
			this.settingsTab.HeaderColor = SystemColors.ControlLightLight;
			this.settingsTab.HeaderFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
			this.settingsTab.HeaderForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
			this.settingsTab.Multiline = true;
			this.settingsTab.Name = "settingsTab";
			this.settingsTab.SelectedIndex = 0;
			this.settingsTab.SizeMode = System.Windows.Forms.TabSizeMode.FillToRight;
			this.settingsTab.TabHeaderColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.ttBucketInfo.SetToolTip(this.settingsTab, resources.GetString("settingsTab.ToolTip"));
			this.accountsTab.AccessibleDescription = null;
			this.accountsTab.AccessibleName = null;
			resources.ApplyResources(this.accountsTab, "accountsTab");
			this.accountsTab.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.accountsTab.BackgroundImage = null;
			this.accountsTab.Controls.Add(this.panel4);
			this.accountsTab.Font = null;
			this.accountsTab.Name = "accountsTab";
			this.ttBucketInfo.SetToolTip(this.accountsTab, resources.GetString("accountsTab.ToolTip"));
			this.accountsTab.UseVisualStyleBackColor = true;
			this.panel4.AccessibleDescription = null;
			this.panel4.AccessibleName = null;
			resources.ApplyResources(this.panel4, "panel4");
			this.panel4.BackColor = SystemColors.ControlLightLight;
			this.panel4.BackgroundImage = null;
			this.panel4.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.panel4.Controls.Add(this.lblBucketInfo);
			this.panel4.Controls.Add(this.pbAmazonImage);
			this.panel4.Controls.Add(this.ppsLblAmazonAccountDtls);
			this.panel4.Controls.Add(this.hpLine6);
			this.panel4.Controls.Add(this.chkDefaultBucket);
			this.panel4.Controls.Add(this.txtBucketName);
			this.panel4.Controls.Add(this.lblBucketName);
			this.panel4.Controls.Add(this.txtSecretKey);
			this.panel4.Controls.Add(this.txtAccesKey);
			this.panel4.Controls.Add(this.lblSecretKey);
			this.panel4.Controls.Add(this.lblAccessKey);
			this.panel4.Controls.Add(this.lnkGetAccessKey);
			this.panel4.Controls.Add(this.lnkAmazonS3);
			this.panel4.Controls.Add(this.hpLine2);
			this.panel4.Font = null;
			this.panel4.Name = "panel4";
			this.ttBucketInfo.SetToolTip(this.panel4, resources.GetString("panel4.ToolTip"));
			this.lblBucketInfo.AccessibleDescription = null;
			this.lblBucketInfo.AccessibleName = null;
			resources.ApplyResources(this.lblBucketInfo, "lblBucketInfo");
			this.lblBucketInfo.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.lblBucketInfo.Name = "lblBucketInfo";
			this.ttBucketInfo.SetToolTip(this.lblBucketInfo, resources.GetString("lblBucketInfo.ToolTip"));
			this.lblBucketInfo.MouseHover += new System.EventHandler(this.lblBucketInfo_MouseHover);
			this.pbAmazonImage.AccessibleDescription = null;
			this.pbAmazonImage.AccessibleName = null;
			resources.ApplyResources(this.pbAmazonImage, "pbAmazonImage");
			this.pbAmazonImage.BackgroundImage = null;
			this.pbAmazonImage.Font = null;
			this.pbAmazonImage.ImageLocation = null;
			this.pbAmazonImage.Name = "pbAmazonImage";
			this.pbAmazonImage.TabStop = false;
			this.ttBucketInfo.SetToolTip(this.pbAmazonImage, resources.GetString("pbAmazonImage.ToolTip"));
			this.ppsLblAmazonAccountDtls.AccessibleDescription = null;
			this.ppsLblAmazonAccountDtls.AccessibleName = null;
			resources.ApplyResources(this.ppsLblAmazonAccountDtls, "ppsLblAmazonAccountDtls");
			this.ppsLblAmazonAccountDtls.BackColor = System.Drawing.Color.Transparent;
			this.ppsLblAmazonAccountDtls.ForeColor = SystemColors.ControlText;
			this.ppsLblAmazonAccountDtls.Name = "ppsLblAmazonAccountDtls";
			this.ttBucketInfo.SetToolTip(this.ppsLblAmazonAccountDtls, resources.GetString("ppsLblAmazonAccountDtls.ToolTip"));
			this.hpLine6.AccessibleDescription = null;
			this.hpLine6.AccessibleName = null;
			resources.ApplyResources(this.hpLine6, "hpLine6");
			this.hpLine6.BackgroundImage = null;
			this.hpLine6.CaptionMarginSpace = 0;
			this.hpLine6.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine6.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine6.Name = "hpLine6";
			this.ttBucketInfo.SetToolTip(this.hpLine6, resources.GetString("hpLine6.ToolTip"));
			this.chkDefaultBucket.AccessibleDescription = null;
			this.chkDefaultBucket.AccessibleName = null;
			resources.ApplyResources(this.chkDefaultBucket, "chkDefaultBucket");
			this.chkDefaultBucket.BackgroundImage = null;
			this.chkDefaultBucket.Checked = true;
			this.chkDefaultBucket.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkDefaultBucket.ForeColor = SystemColors.ControlText;
			this.chkDefaultBucket.Name = "chkDefaultBucket";
			this.ttBucketInfo.SetToolTip(this.chkDefaultBucket, resources.GetString("chkDefaultBucket.ToolTip"));
			this.chkDefaultBucket.UseVisualStyleBackColor = true;
			this.chkDefaultBucket.CheckedChanged += new System.EventHandler(this.chkDefaultBucket_CheckedChanged);
			this.txtBucketName.AccessibleDescription = null;
			this.txtBucketName.AccessibleName = null;
			resources.ApplyResources(this.txtBucketName, "txtBucketName");
			this.txtBucketName.BackgroundImage = null;
			this.txtBucketName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtBucketName.ForeColor = SystemColors.ControlText;
			this.txtBucketName.Name = "txtBucketName";
			this.txtBucketName.ReadOnly = true;
			this.ttBucketInfo.SetToolTip(this.txtBucketName, resources.GetString("txtBucketName.ToolTip"));
			this.txtBucketName.TextChanged += new System.EventHandler(this.txtBucketName_TextChanged);
			this.lblBucketName.AccessibleDescription = null;
			this.lblBucketName.AccessibleName = null;
			resources.ApplyResources(this.lblBucketName, "lblBucketName");
			this.lblBucketName.BackColor = SystemColors.ActiveCaptionText;
			this.lblBucketName.Font = null;
			this.lblBucketName.ForeColor = SystemColors.ControlText;
			this.lblBucketName.Name = "lblBucketName";
			this.ttBucketInfo.SetToolTip(this.lblBucketName, resources.GetString("lblBucketName.ToolTip"));
			this.txtSecretKey.AccessibleDescription = null;
			this.txtSecretKey.AccessibleName = null;
			resources.ApplyResources(this.txtSecretKey, "txtSecretKey");
			this.txtSecretKey.BackgroundImage = null;
			this.txtSecretKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtSecretKey.ForeColor = SystemColors.ControlText;
			this.txtSecretKey.Name = "txtSecretKey";
			this.ttBucketInfo.SetToolTip(this.txtSecretKey, resources.GetString("txtSecretKey.ToolTip"));
			this.txtSecretKey.UseSystemPasswordChar = true;
			this.txtSecretKey.TextChanged += new System.EventHandler(this.txtSecretKey_TextChanged);
			this.txtAccesKey.AccessibleDescription = null;
			this.txtAccesKey.AccessibleName = null;
			resources.ApplyResources(this.txtAccesKey, "txtAccesKey");
			this.txtAccesKey.BackgroundImage = null;
			this.txtAccesKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.txtAccesKey.ForeColor = SystemColors.ControlText;
			this.txtAccesKey.Name = "txtAccesKey";
			this.ttBucketInfo.SetToolTip(this.txtAccesKey, resources.GetString("txtAccesKey.ToolTip"));
			this.txtAccesKey.TextChanged += new System.EventHandler(this.txtAccesKey_TextChanged);
			this.lblSecretKey.AccessibleDescription = null;
			this.lblSecretKey.AccessibleName = null;
			resources.ApplyResources(this.lblSecretKey, "lblSecretKey");
			this.lblSecretKey.ForeColor = SystemColors.ControlText;
			this.lblSecretKey.Name = "lblSecretKey";
			this.ttBucketInfo.SetToolTip(this.lblSecretKey, resources.GetString("lblSecretKey.ToolTip"));
			this.lblAccessKey.AccessibleDescription = null;
			this.lblAccessKey.AccessibleName = null;
			resources.ApplyResources(this.lblAccessKey, "lblAccessKey");
			this.lblAccessKey.ForeColor = SystemColors.ControlText;
			this.lblAccessKey.Name = "lblAccessKey";
			this.ttBucketInfo.SetToolTip(this.lblAccessKey, resources.GetString("lblAccessKey.ToolTip"));
			this.lnkGetAccessKey.AccessibleDescription = null;
			this.lnkGetAccessKey.AccessibleName = null;
			resources.ApplyResources(this.lnkGetAccessKey, "lnkGetAccessKey");
			this.lnkGetAccessKey.Name = "lnkGetAccessKey";
			this.lnkGetAccessKey.TabStop = true;
			this.ttBucketInfo.SetToolTip(this.lnkGetAccessKey, resources.GetString("lnkGetAccessKey.ToolTip"));
			this.lnkGetAccessKey.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkGetAccessKey_LinkClicked);
			this.lnkAmazonS3.AccessibleDescription = null;
			this.lnkAmazonS3.AccessibleName = null;
			resources.ApplyResources(this.lnkAmazonS3, "lnkAmazonS3");
			this.lnkAmazonS3.Name = "lnkAmazonS3";
			this.lnkAmazonS3.TabStop = true;
			this.ttBucketInfo.SetToolTip(this.lnkAmazonS3, resources.GetString("lnkAmazonS3.ToolTip"));
			this.lnkAmazonS3.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkAmazonS3_LinkClicked);
			this.hpLine2.AccessibleDescription = null;
			this.hpLine2.AccessibleName = null;
			resources.ApplyResources(this.hpLine2, "hpLine2");
			this.hpLine2.BackgroundImage = null;
			this.hpLine2.CaptionMarginSpace = 0;
			this.hpLine2.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine2.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine2.Name = "hpLine2";
			this.ttBucketInfo.SetToolTip(this.hpLine2, resources.GetString("hpLine2.ToolTip"));
			this.schTab.AccessibleDescription = null;
			this.schTab.AccessibleName = null;
			resources.ApplyResources(this.schTab, "schTab");
			this.schTab.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.schTab.BackgroundImage = null;
			this.schTab.Controls.Add(this.qPanel2);
			this.schTab.Font = null;
			this.schTab.Name = "schTab";
			this.ttBucketInfo.SetToolTip(this.schTab, resources.GetString("schTab.ToolTip"));
			this.schTab.UseVisualStyleBackColor = true;
			this.qPanel2.AccessibleDescription = null;
			this.qPanel2.AccessibleName = null;
			resources.ApplyResources(this.qPanel2, "qPanel2");
			this.qPanel2.BackColor = SystemColors.ControlLightLight;
			this.qPanel2.BackgroundImage = null;
			this.qPanel2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.qPanel2.Controls.Add(this.qbClearAll);
			this.qPanel2.Controls.Add(this.qbSelectAll);
			this.qPanel2.Controls.Add(this.hpLine4);
			this.qPanel2.Controls.Add(this.lblBackupSize);
			this.qPanel2.Controls.Add(this.qbBackupSize);
			this.qPanel2.Controls.Add(this.cmbEndFormat);
			this.qPanel2.Controls.Add(this.cmbEndMM);
			this.qPanel2.Controls.Add(this.cmbEndHH);
			this.qPanel2.Controls.Add(this.cmbStartFormat);
			this.qPanel2.Controls.Add(this.cmbStartMM);
			this.qPanel2.Controls.Add(this.cmbStartHH);
			this.qPanel2.Controls.Add(this.lblTimeFormatEnd);
			this.qPanel2.Controls.Add(this.lblEndat);
			this.qPanel2.Controls.Add(this.lblTimeFormatStart);
			this.qPanel2.Controls.Add(this.lblStartat);
			this.qPanel2.Controls.Add(this.hpLine5);
			this.qPanel2.Controls.Add(this.flpSharedFloders);
			this.qPanel2.Controls.Add(this.chkEnableScheduleBckup);
			this.qPanel2.Controls.Add(this.hpLine3);
			this.qPanel2.Font = null;
			this.qPanel2.Name = "qPanel2";
			this.ttBucketInfo.SetToolTip(this.qPanel2, resources.GetString("qPanel2.ToolTip"));
			this.qbClearAll.AccessibleDescription = null;
			this.qbClearAll.AccessibleName = null;
			resources.ApplyResources(this.qbClearAll, "qbClearAll");
			this.qbClearAll.BackColor = System.Drawing.Color.Transparent;
			this.qbClearAll.BackgroundImage = null;
			this.qbClearAll.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
			this.qbClearAll.FlatAppearance.BorderSize = 0;
			this.qbClearAll.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.qbClearAll.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.qbClearAll.ForeColor = SystemColors.ControlText;
			this.qbClearAll.IsHovered = false;
			this.qbClearAll.IsPressed = false;
			this.qbClearAll.Margins = 0;
			this.qbClearAll.MaximumSize = new System.Drawing.Size(360, 21);
			this.qbClearAll.MinimumSize = new System.Drawing.Size(72, 21);
			this.qbClearAll.Name = "qbClearAll";
			this.ttBucketInfo.SetToolTip(this.qbClearAll, resources.GetString("qbClearAll.ToolTip"));
			this.qbClearAll.UseVisualStyleBackColor = true;
			this.qbClearAll.Click += new System.EventHandler(this.qbClearAll_Click);
			this.qbSelectAll.AccessibleDescription = null;
			this.qbSelectAll.AccessibleName = null;
			resources.ApplyResources(this.qbSelectAll, "qbSelectAll");
			this.qbSelectAll.BackColor = System.Drawing.Color.Transparent;
			this.qbSelectAll.BackgroundImage = null;
			this.qbSelectAll.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
			this.qbSelectAll.FlatAppearance.BorderSize = 0;
			this.qbSelectAll.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.qbSelectAll.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.qbSelectAll.ForeColor = SystemColors.ControlText;
			this.qbSelectAll.IsHovered = false;
			this.qbSelectAll.IsPressed = false;
			this.qbSelectAll.Margins = 0;
			this.qbSelectAll.MaximumSize = new System.Drawing.Size(360, 21);
			this.qbSelectAll.MinimumSize = new System.Drawing.Size(72, 21);
			this.qbSelectAll.Name = "qbSelectAll";
			this.ttBucketInfo.SetToolTip(this.qbSelectAll, resources.GetString("qbSelectAll.ToolTip"));
			this.qbSelectAll.UseVisualStyleBackColor = true;
			this.qbSelectAll.Click += new System.EventHandler(this.qbSelectAll_Click);
			this.hpLine4.AccessibleDescription = null;
			this.hpLine4.AccessibleName = null;
			resources.ApplyResources(this.hpLine4, "hpLine4");
			this.hpLine4.BackgroundImage = null;
			this.hpLine4.CaptionMarginSpace = 0;
			this.hpLine4.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine4.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine4.Name = "hpLine4";
			this.ttBucketInfo.SetToolTip(this.hpLine4, resources.GetString("hpLine4.ToolTip"));
			this.lblBackupSize.AccessibleDescription = null;
			this.lblBackupSize.AccessibleName = null;
			resources.ApplyResources(this.lblBackupSize, "lblBackupSize");
			this.lblBackupSize.Font = null;
			this.lblBackupSize.Name = "lblBackupSize";
			this.ttBucketInfo.SetToolTip(this.lblBackupSize, resources.GetString("lblBackupSize.ToolTip"));
			this.qbBackupSize.AccessibleDescription = null;
			this.qbBackupSize.AccessibleName = null;
			resources.ApplyResources(this.qbBackupSize, "qbBackupSize");
			this.qbBackupSize.BackColor = System.Drawing.Color.Transparent;
			this.qbBackupSize.BackgroundImage = null;
			this.qbBackupSize.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
			this.qbBackupSize.FlatAppearance.BorderSize = 0;
			this.qbBackupSize.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.qbBackupSize.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.qbBackupSize.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
			this.qbBackupSize.IsHovered = false;
			this.qbBackupSize.IsPressed = false;
			this.qbBackupSize.Margins = 0;
			this.qbBackupSize.MaximumSize = new System.Drawing.Size(360, 21);
			this.qbBackupSize.MinimumSize = new System.Drawing.Size(72, 21);
			this.qbBackupSize.Name = "qbBackupSize";
			this.ttBucketInfo.SetToolTip(this.qbBackupSize, resources.GetString("qbBackupSize.ToolTip"));
			this.qbBackupSize.UseVisualStyleBackColor = true;
			this.qbBackupSize.Click += new System.EventHandler(this.qbBackupSize_Click);
			this.cmbEndFormat.AccessibleDescription = null;
			this.cmbEndFormat.AccessibleName = null;
			resources.ApplyResources(this.cmbEndFormat, "cmbEndFormat");
			this.cmbEndFormat.BackColor = System.Drawing.Color.White;
			this.cmbEndFormat.BackgroundImage = null;
			this.cmbEndFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEndFormat.ForeColor = SystemColors.ControlText;
			this.cmbEndFormat.FormattingEnabled = true;
			this.cmbEndFormat.Items.AddRange(new object[]
			{
				resources.GetString("cmbEndFormat.Items"),
				resources.GetString("cmbEndFormat.Items1")
			});
			this.cmbEndFormat.Name = "cmbEndFormat";
			this.ttBucketInfo.SetToolTip(this.cmbEndFormat, resources.GetString("cmbEndFormat.ToolTip"));
			this.cmbEndFormat.SelectedIndexChanged += new System.EventHandler(this.cmbEndFormat_SelectedIndexChanged);
			this.cmbEndMM.AccessibleDescription = null;
			this.cmbEndMM.AccessibleName = null;
			resources.ApplyResources(this.cmbEndMM, "cmbEndMM");
			this.cmbEndMM.BackColor = System.Drawing.Color.White;
			this.cmbEndMM.BackgroundImage = null;
			this.cmbEndMM.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEndMM.ForeColor = SystemColors.ControlText;
			this.cmbEndMM.FormattingEnabled = true;
			this.cmbEndMM.Items.AddRange(new object[]
			{
				resources.GetString("cmbEndMM.Items"),
				resources.GetString("cmbEndMM.Items1"),
				resources.GetString("cmbEndMM.Items2"),
				resources.GetString("cmbEndMM.Items3"),
				resources.GetString("cmbEndMM.Items4"),
				resources.GetString("cmbEndMM.Items5"),
				resources.GetString("cmbEndMM.Items6"),
				resources.GetString("cmbEndMM.Items7"),
				resources.GetString("cmbEndMM.Items8"),
				resources.GetString("cmbEndMM.Items9"),
				resources.GetString("cmbEndMM.Items10"),
				resources.GetString("cmbEndMM.Items11")
			});
			this.cmbEndMM.Name = "cmbEndMM";
			this.ttBucketInfo.SetToolTip(this.cmbEndMM, resources.GetString("cmbEndMM.ToolTip"));
			this.cmbEndMM.SelectedIndexChanged += new System.EventHandler(this.cmbStartMM_SelectedIndexChanged);
			this.cmbEndHH.AccessibleDescription = null;
			this.cmbEndHH.AccessibleName = null;
			resources.ApplyResources(this.cmbEndHH, "cmbEndHH");
			this.cmbEndHH.BackColor = System.Drawing.Color.White;
			this.cmbEndHH.BackgroundImage = null;
			this.cmbEndHH.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbEndHH.ForeColor = SystemColors.ControlText;
			this.cmbEndHH.FormattingEnabled = true;
			this.cmbEndHH.Items.AddRange(new object[]
			{
				resources.GetString("cmbEndHH.Items"),
				resources.GetString("cmbEndHH.Items1"),
				resources.GetString("cmbEndHH.Items2"),
				resources.GetString("cmbEndHH.Items3"),
				resources.GetString("cmbEndHH.Items4"),
				resources.GetString("cmbEndHH.Items5"),
				resources.GetString("cmbEndHH.Items6"),
				resources.GetString("cmbEndHH.Items7"),
				resources.GetString("cmbEndHH.Items8"),
				resources.GetString("cmbEndHH.Items9"),
				resources.GetString("cmbEndHH.Items10"),
				resources.GetString("cmbEndHH.Items11")
			});
			this.cmbEndHH.Name = "cmbEndHH";
			this.ttBucketInfo.SetToolTip(this.cmbEndHH, resources.GetString("cmbEndHH.ToolTip"));
			this.cmbEndHH.SelectedIndexChanged += new System.EventHandler(this.cmbEndHH_SelectedIndexChanged);
			this.cmbStartFormat.AccessibleDescription = null;
			this.cmbStartFormat.AccessibleName = null;
			resources.ApplyResources(this.cmbStartFormat, "cmbStartFormat");
			this.cmbStartFormat.BackColor = System.Drawing.Color.White;
			this.cmbStartFormat.BackgroundImage = null;
			this.cmbStartFormat.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbStartFormat.ForeColor = SystemColors.ControlText;
			this.cmbStartFormat.FormattingEnabled = true;
			this.cmbStartFormat.Items.AddRange(new object[]
			{
				resources.GetString("cmbStartFormat.Items"),
				resources.GetString("cmbStartFormat.Items1")
			});
			this.cmbStartFormat.Name = "cmbStartFormat";
			this.ttBucketInfo.SetToolTip(this.cmbStartFormat, resources.GetString("cmbStartFormat.ToolTip"));
			this.cmbStartFormat.SelectedIndexChanged += new System.EventHandler(this.cmbStartFormat_SelectedIndexChanged);
			this.cmbStartMM.AccessibleDescription = null;
			this.cmbStartMM.AccessibleName = null;
			resources.ApplyResources(this.cmbStartMM, "cmbStartMM");
			this.cmbStartMM.BackColor = System.Drawing.Color.White;
			this.cmbStartMM.BackgroundImage = null;
			this.cmbStartMM.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbStartMM.ForeColor = SystemColors.ControlText;
			this.cmbStartMM.FormattingEnabled = true;
			this.cmbStartMM.Items.AddRange(new object[]
			{
				resources.GetString("cmbStartMM.Items"),
				resources.GetString("cmbStartMM.Items1"),
				resources.GetString("cmbStartMM.Items2"),
				resources.GetString("cmbStartMM.Items3"),
				resources.GetString("cmbStartMM.Items4"),
				resources.GetString("cmbStartMM.Items5"),
				resources.GetString("cmbStartMM.Items6"),
				resources.GetString("cmbStartMM.Items7"),
				resources.GetString("cmbStartMM.Items8"),
				resources.GetString("cmbStartMM.Items9"),
				resources.GetString("cmbStartMM.Items10"),
				resources.GetString("cmbStartMM.Items11")
			});
			this.cmbStartMM.Name = "cmbStartMM";
			this.ttBucketInfo.SetToolTip(this.cmbStartMM, resources.GetString("cmbStartMM.ToolTip"));
			this.cmbStartMM.SelectedIndexChanged += new System.EventHandler(this.cmbStartMM_SelectedIndexChanged);
			this.cmbStartHH.AccessibleDescription = null;
			this.cmbStartHH.AccessibleName = null;
			resources.ApplyResources(this.cmbStartHH, "cmbStartHH");
			this.cmbStartHH.BackColor = System.Drawing.Color.White;
			this.cmbStartHH.BackgroundImage = null;
			this.cmbStartHH.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cmbStartHH.ForeColor = SystemColors.ControlText;
			this.cmbStartHH.FormattingEnabled = true;
			this.cmbStartHH.Items.AddRange(new object[]
			{
				resources.GetString("cmbStartHH.Items"),
				resources.GetString("cmbStartHH.Items1"),
				resources.GetString("cmbStartHH.Items2"),
				resources.GetString("cmbStartHH.Items3"),
				resources.GetString("cmbStartHH.Items4"),
				resources.GetString("cmbStartHH.Items5"),
				resources.GetString("cmbStartHH.Items6"),
				resources.GetString("cmbStartHH.Items7"),
				resources.GetString("cmbStartHH.Items8"),
				resources.GetString("cmbStartHH.Items9"),
				resources.GetString("cmbStartHH.Items10"),
				resources.GetString("cmbStartHH.Items11")
			});
			this.cmbStartHH.Name = "cmbStartHH";
			this.ttBucketInfo.SetToolTip(this.cmbStartHH, resources.GetString("cmbStartHH.ToolTip"));
			this.cmbStartHH.SelectedIndexChanged += new System.EventHandler(this.cmbStartHH_SelectedIndexChanged);
			this.lblTimeFormatEnd.AccessibleDescription = null;
			this.lblTimeFormatEnd.AccessibleName = null;
			resources.ApplyResources(this.lblTimeFormatEnd, "lblTimeFormatEnd");
			this.lblTimeFormatEnd.ForeColor = SystemColors.ControlText;
			this.lblTimeFormatEnd.Name = "lblTimeFormatEnd";
			this.ttBucketInfo.SetToolTip(this.lblTimeFormatEnd, resources.GetString("lblTimeFormatEnd.ToolTip"));
			this.lblEndat.AccessibleDescription = null;
			this.lblEndat.AccessibleName = null;
			resources.ApplyResources(this.lblEndat, "lblEndat");
			this.lblEndat.BackColor = SystemColors.ActiveCaptionText;
			this.lblEndat.ForeColor = SystemColors.ControlText;
			this.lblEndat.Name = "lblEndat";
			this.ttBucketInfo.SetToolTip(this.lblEndat, resources.GetString("lblEndat.ToolTip"));
			this.lblTimeFormatStart.AccessibleDescription = null;
			this.lblTimeFormatStart.AccessibleName = null;
			resources.ApplyResources(this.lblTimeFormatStart, "lblTimeFormatStart");
			this.lblTimeFormatStart.ForeColor = SystemColors.ControlText;
			this.lblTimeFormatStart.Name = "lblTimeFormatStart";
			this.ttBucketInfo.SetToolTip(this.lblTimeFormatStart, resources.GetString("lblTimeFormatStart.ToolTip"));
			this.lblStartat.AccessibleDescription = null;
			this.lblStartat.AccessibleName = null;
			resources.ApplyResources(this.lblStartat, "lblStartat");
			this.lblStartat.BackColor = SystemColors.ActiveCaptionText;
			this.lblStartat.ForeColor = SystemColors.ControlText;
			this.lblStartat.Name = "lblStartat";
			this.ttBucketInfo.SetToolTip(this.lblStartat, resources.GetString("lblStartat.ToolTip"));
			this.hpLine5.AccessibleDescription = null;
			this.hpLine5.AccessibleName = null;
			resources.ApplyResources(this.hpLine5, "hpLine5");
			this.hpLine5.BackgroundImage = null;
			this.hpLine5.CaptionMarginSpace = 0;
			this.hpLine5.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine5.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine5.Name = "hpLine5";
			this.ttBucketInfo.SetToolTip(this.hpLine5, resources.GetString("hpLine5.ToolTip"));
			this.flpSharedFloders.AccessibleDescription = null;
			this.flpSharedFloders.AccessibleName = null;
			resources.ApplyResources(this.flpSharedFloders, "flpSharedFloders");
			this.flpSharedFloders.BackgroundImage = null;
			this.flpSharedFloders.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.flpSharedFloders.Font = null;
			this.flpSharedFloders.Name = "flpSharedFloders";
			this.ttBucketInfo.SetToolTip(this.flpSharedFloders, resources.GetString("flpSharedFloders.ToolTip"));
			this.chkEnableScheduleBckup.AccessibleDescription = null;
			this.chkEnableScheduleBckup.AccessibleName = null;
			resources.ApplyResources(this.chkEnableScheduleBckup, "chkEnableScheduleBckup");
			this.chkEnableScheduleBckup.BackgroundImage = null;
			this.chkEnableScheduleBckup.Checked = true;
			this.chkEnableScheduleBckup.CheckState = System.Windows.Forms.CheckState.Checked;
			this.chkEnableScheduleBckup.Font = null;
			this.chkEnableScheduleBckup.Name = "chkEnableScheduleBckup";
			this.ttBucketInfo.SetToolTip(this.chkEnableScheduleBckup, resources.GetString("chkEnableScheduleBckup.ToolTip"));
			this.chkEnableScheduleBckup.UseVisualStyleBackColor = true;
			this.chkEnableScheduleBckup.CheckedChanged += new System.EventHandler(this.chkEnableScheduleBckup_CheckedChanged);
			this.hpLine3.AccessibleDescription = null;
			this.hpLine3.AccessibleName = null;
			resources.ApplyResources(this.hpLine3, "hpLine3");
			this.hpLine3.BackgroundImage = null;
			this.hpLine3.CaptionMarginSpace = 0;
			this.hpLine3.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine3.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine3.Name = "hpLine3";
			this.ttBucketInfo.SetToolTip(this.hpLine3, resources.GetString("hpLine3.ToolTip"));
			this.restoreTab.AccessibleDescription = null;
			this.restoreTab.AccessibleName = null;
			resources.ApplyResources(this.restoreTab, "restoreTab");
			this.restoreTab.BackColor = System.Drawing.Color.FromArgb(240, 240, 240);
			this.restoreTab.BackgroundImage = null;
			this.restoreTab.Controls.Add(this.qPanel1);
			this.restoreTab.Font = null;
			this.restoreTab.Name = "restoreTab";
			this.ttBucketInfo.SetToolTip(this.restoreTab, resources.GetString("restoreTab.ToolTip"));
			this.restoreTab.UseVisualStyleBackColor = true;
			this.qPanel1.AccessibleDescription = null;
			this.qPanel1.AccessibleName = null;
			resources.ApplyResources(this.qPanel1, "qPanel1");
			this.qPanel1.BackColor = SystemColors.ControlLightLight;
			this.qPanel1.BackgroundImage = null;
			this.qPanel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.qPanel1.Controls.Add(this.rdbOverwrite);
			this.qPanel1.Controls.Add(this.rdbKeepExisting);
			this.qPanel1.Controls.Add(this.hpLine1);
			this.qPanel1.Font = null;
			this.qPanel1.Name = "qPanel1";
			this.ttBucketInfo.SetToolTip(this.qPanel1, resources.GetString("qPanel1.ToolTip"));
			this.rdbOverwrite.AccessibleDescription = null;
			this.rdbOverwrite.AccessibleName = null;
			resources.ApplyResources(this.rdbOverwrite, "rdbOverwrite");
			this.rdbOverwrite.BackgroundImage = null;
			this.rdbOverwrite.Name = "rdbOverwrite";
			this.rdbOverwrite.Theme = HPRadioButton.ThemeType.Blue;
			this.ttBucketInfo.SetToolTip(this.rdbOverwrite, resources.GetString("rdbOverwrite.ToolTip"));
			this.rdbOverwrite.CheckedChanged += new System.EventHandler(this.rdbOverwrite_CheckedChanged);
			this.rdbKeepExisting.AccessibleDescription = null;
			this.rdbKeepExisting.AccessibleName = null;
			resources.ApplyResources(this.rdbKeepExisting, "rdbKeepExisting");
			this.rdbKeepExisting.BackgroundImage = null;
			this.rdbKeepExisting.Checked = true;
			this.rdbKeepExisting.Name = "rdbKeepExisting";
			this.rdbKeepExisting.TabStop = true;
			this.rdbKeepExisting.Theme = HPRadioButton.ThemeType.Blue;
			this.ttBucketInfo.SetToolTip(this.rdbKeepExisting, resources.GetString("rdbKeepExisting.ToolTip"));
			this.rdbKeepExisting.CheckedChanged += new System.EventHandler(this.rdbKeepExisting_CheckedChanged);
			this.hpLine1.AccessibleDescription = null;
			this.hpLine1.AccessibleName = null;
			resources.ApplyResources(this.hpLine1, "hpLine1");
			this.hpLine1.BackgroundImage = null;
			this.hpLine1.CaptionMarginSpace = 0;
			this.hpLine1.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine1.LineColor = System.Drawing.Color.SteelBlue;
			this.hpLine1.Name = "hpLine1";
			this.ttBucketInfo.SetToolTip(this.hpLine1, resources.GetString("hpLine1.ToolTip"));
			this.wakeLabel.AccessibleDescription = null;
			this.wakeLabel.AccessibleName = null;
			resources.ApplyResources(this.wakeLabel, "wakeLabel");
			this.wakeLabel.Font = null;
			this.wakeLabel.Name = "wakeLabel";
			this.ttBucketInfo.SetToolTip(this.wakeLabel, resources.GetString("wakeLabel.ToolTip"));
			this.label23.AccessibleDescription = null;
			this.label23.AccessibleName = null;
			resources.ApplyResources(this.label23, "label23");
			this.label23.Font = null;
			this.label23.Name = "label23";
			this.ttBucketInfo.SetToolTip(this.label23, resources.GetString("label23.ToolTip"));
			this.sleepNow.AccessibleDescription = null;
			this.sleepNow.AccessibleName = null;
			resources.ApplyResources(this.sleepNow, "sleepNow");
			this.sleepNow.BackColor = System.Drawing.Color.Transparent;
			this.sleepNow.BackgroundImage = null;
			this.sleepNow.DisabledForeColor = System.Drawing.Color.FromArgb(153, 153, 153);
			this.sleepNow.FlatAppearance.BorderSize = 0;
			this.sleepNow.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
			this.sleepNow.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
			this.sleepNow.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
			this.sleepNow.IsHovered = false;
			this.sleepNow.IsPressed = false;
			this.sleepNow.Margins = 0;
			this.sleepNow.MaximumSize = new System.Drawing.Size(360, 21);
			this.sleepNow.MinimumSize = new System.Drawing.Size(72, 21);
			this.sleepNow.Name = "sleepNow";
			this.ttBucketInfo.SetToolTip(this.sleepNow, resources.GetString("sleepNow.ToolTip"));
			this.sleepNow.UseVisualStyleBackColor = true;
			this.label8.AccessibleDescription = null;
			this.label8.AccessibleName = null;
			resources.ApplyResources(this.label8, "label8");
			this.label8.Font = null;
			this.label8.Name = "label8";
			this.ttBucketInfo.SetToolTip(this.label8, resources.GetString("label8.ToolTip"));
			this.label3.AccessibleDescription = null;
			this.label3.AccessibleName = null;
			resources.ApplyResources(this.label3, "label3");
			this.label3.Font = null;
			this.label3.Name = "label3";
			this.ttBucketInfo.SetToolTip(this.label3, resources.GetString("label3.ToolTip"));
			this.dailyWake.AccessibleDescription = null;
			this.dailyWake.AccessibleName = null;
			resources.ApplyResources(this.dailyWake, "dailyWake");
			this.dailyWake.BackgroundImage = null;
			this.dailyWake.CalendarFont = null;
			this.dailyWake.Font = null;
			this.dailyWake.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dailyWake.Name = "dailyWake";
			this.dailyWake.ShowUpDown = true;
			this.ttBucketInfo.SetToolTip(this.dailyWake, resources.GetString("dailyWake.ToolTip"));
			this.dailySleep.AccessibleDescription = null;
			this.dailySleep.AccessibleName = null;
			resources.ApplyResources(this.dailySleep, "dailySleep");
			this.dailySleep.BackgroundImage = null;
			this.dailySleep.CalendarFont = null;
			this.dailySleep.Font = null;
			this.dailySleep.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
			this.dailySleep.Name = "dailySleep";
			this.dailySleep.ShowUpDown = true;
			this.ttBucketInfo.SetToolTip(this.dailySleep, resources.GetString("dailySleep.ToolTip"));
			this.cbEnableSleep.AccessibleDescription = null;
			this.cbEnableSleep.AccessibleName = null;
			resources.ApplyResources(this.cbEnableSleep, "cbEnableSleep");
			this.cbEnableSleep.BackgroundImage = null;
			this.cbEnableSleep.Font = null;
			this.cbEnableSleep.Name = "cbEnableSleep";
			this.ttBucketInfo.SetToolTip(this.cbEnableSleep, resources.GetString("cbEnableSleep.ToolTip"));
			this.cbEnableSleep.UseVisualStyleBackColor = true;
			this.hpLine7.AccessibleDescription = null;
			this.hpLine7.AccessibleName = null;
			resources.ApplyResources(this.hpLine7, "hpLine7");
			this.hpLine7.BackgroundImage = null;
			this.hpLine7.CaptionMarginSpace = 0;
			this.hpLine7.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.hpLine7.LineColor = System.Drawing.Color.LightSteelBlue;
			this.hpLine7.Name = "hpLine7";
			this.ttBucketInfo.SetToolTip(this.hpLine7, resources.GetString("hpLine7.ToolTip"));
			this.imageList1.ImageStream = (System.Windows.Forms.ImageListStreamer)resources.GetObject("imageList1.ImageStream");
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			this.imageList1.Images.SetKeyName(0, "help.ico");
			this.AccessibleDescription = null;
			this.AccessibleName = null;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = SystemColors.ActiveCaptionText;
			this.BackgroundImage = null;
			base.Controls.Add(this.settingsTab);
			this.Font = null;
			base.Name = "HomeServerSettingsExtender";
			this.ttBucketInfo.SetToolTip(this, resources.GetString("$this.ToolTip"));
			base.Load += new System.EventHandler(this.HomeServerSettingsExtender_Load);
			this.settingsTab.ResumeLayout(false);
			this.accountsTab.ResumeLayout(false);
			this.panel4.ResumeLayout(false);
			this.panel4.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pbAmazonImage)).EndInit();
			this.schTab.ResumeLayout(false);
			this.qPanel2.ResumeLayout(false);
			this.qPanel2.PerformLayout();
			this.restoreTab.ResumeLayout(false);
			this.qPanel1.ResumeLayout(false);
			this.qPanel1.PerformLayout();
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Reads saved settings into the controls. Any exception is shown in a message box and ends
		/// the load, so the fields after the failing step keep their current values.
		/// </summary>
		private void LoadSettings()
		{
			try
			{
				// A fresh settings object is made on every load and later reused by Commit to hold
				// and save the edited values.
				this.backupConfigSettings = new BackupConfigSettings();
				this.backupConfigSettings.LoadSettings();
				this.txtAccesKey.Text = this.backupConfigSettings.AmazonS3AccessKey.Trim();
				this.txtSecretKey.Text = this.backupConfigSettings.AmazonS3SecretKey.Trim();
				// The two radio buttons mirror one flag. Keep Existing is checked when
				// OverwriteFlag is false.
				this.rdbKeepExisting.Checked = !this.backupConfigSettings.OverwriteFlag;
				this.rdbOverwrite.Checked = this.backupConfigSettings.OverwriteFlag;
				// A missing bucket name is shown as "default". Saved names are lowercased so they
				// can pass the lowercase-only validation.
				if (string.IsNullOrEmpty(this.backupConfigSettings.BucketName))
				{
					this.txtBucketName.Text = BackupUtils.DefaultBucket;
					this.chkDefaultBucket.Checked = true;
				}
				else
				{
					// The checkbox is set before the text because its change handler clears the
					// text box. The next line then puts the saved name back.
					this.chkDefaultBucket.Checked = (this.backupConfigSettings.BucketName.ToLower() == BackupUtils.DefaultBucket);
					this.txtBucketName.Text = this.backupConfigSettings.BucketName.ToLower();
				}
				// Must run after ShowWHSInfo has created the share checkboxes, because it ticks
				// them by name.
				this.LoadScheduleSettings();
				// When either key is missing, the account tab opens with focus on the first empty
				// key. Otherwise the schedule tab opens.
				if (string.IsNullOrEmpty(this.backupConfigSettings.AmazonS3AccessKey.Trim()) || string.IsNullOrEmpty(this.backupConfigSettings.AmazonS3SecretKey.Trim()))
				{
					// Index 0 is the account tab and index 1 is the schedule tab, following the
					// order in which InitializeComponent adds them.
					this.settingsTab.SelectTab(0);
					if (string.IsNullOrEmpty(this.backupConfigSettings.AmazonS3AccessKey.Trim()))
					{
						this.txtAccesKey.Focus();
					}
					else
					{
						this.txtSecretKey.Focus();
					}
				}
				else
				{
					this.settingsTab.SelectTab(1);
				}
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Rebuilds one checkbox per server share. When there are no shares, scheduled backup
		/// cannot be enabled and Select All stays off.
		/// </summary>
		public void ShowWHSInfo()
		{
			try
			{
				// The size shown belongs to the previous selection, so it is cleared and its
				// button disabled until shares are ticked again.
				this.lblBackupSize.Text = string.Empty;
				this.qbBackupSize.Enabled = false;
				this.shares = new WHSSharesInfo().GetShares();
				if (this.shares.Length == 0)
				{
					this.chkEnableScheduleBckup.Enabled = false;
				}
				// Select All is usable only when there is at least one share and scheduling is
				// checked.
				if (this.shares.Length > 0 & this.chkEnableScheduleBckup.Checked)
				{
					this.qbSelectAll.Enabled = true;
				}
				else
				{
					this.qbSelectAll.Enabled = false;
				}
				// Removes the previous checkboxes so that repeated calls rebuild the list instead
				// of adding duplicates.
				foreach (Control control in this.flpSharedFloders.Controls)
				{
					this.flpSharedFloders.Controls.Clear();
				}
				foreach (string share in this.shares)
				{
					CheckBox checkBox = new CheckBox();
					this.flpSharedFloders.Controls.Add(checkBox);
					// Handlers are attached before the saved shares are ticked, so
					// LoadScheduleSettings also runs chkbox_CheckedChanged. While controlsLoaded
					// is false, that only updates the buttons.
					checkBox.CheckedChanged += new System.EventHandler(this.chkbox_CheckedChanged);
					checkBox.AutoSize = false;
					// Name is what CheckSelectedShare matches and SaveScheduleSettings stores, and
					// Text is what bw_DoWork sends for size lookup. Both hold the share name.
					checkBox.Name = share;
					checkBox.Size = new System.Drawing.Size(150, 15);
					checkBox.Text = share;
					checkBox.FlatStyle = FlatStyle.Flat;
					checkBox.UseVisualStyleBackColor = true;
				}
			}
			catch (Exception exception)
			{
				QMessageBox.Show(Resources.getSharesErrorMsg + exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Checks the fields in a fixed order and stops at the first failure, switching to the
		/// relevant tab and focusing that field. The order is access key, secret key, bucket name
		/// present, no '.' or '_', a length of 3 to 63, the name pattern, and, when scheduling is
		/// enabled, at least one share checked.
		/// </summary>
		private bool ValidateSettings()
		{
			bool result = false;
			// A key that is only whitespace counts as empty and is cleared from the field.
			if (string.IsNullOrEmpty(this.txtAccesKey.Text.Trim()))
			{
				QMessageBox.Show(Resources.accessKeyErrorMsg, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				this.txtAccesKey.Text = string.Empty;
				this.settingsTab.SelectTab(0);
				this.txtAccesKey.Focus();
				result = false;
			}
			else
			{
				if (string.IsNullOrEmpty(this.txtSecretKey.Text.Trim()))
				{
					QMessageBox.Show(Resources.secreKeyNotEmptyMsg, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					this.txtSecretKey.Text = string.Empty;
					this.settingsTab.SelectTab(0);
					this.txtSecretKey.Focus();
					result = false;
				}
				else
				{
					// When the default box is checked, the name field already holds the default
					// name, and that name still goes through the checks below.
					if (!this.chkDefaultBucket.Checked && string.IsNullOrEmpty(this.txtBucketName.Text.Trim()))
					{
						QMessageBox.Show(Resources.bucketNameNotEmptyMsg, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
						this.txtBucketName.Text = string.Empty;
						this.settingsTab.SelectTab(0);
						this.txtBucketName.Focus();
						result = false;
					}
					else
					{
						// Dots are rejected here, so the dotted-label part of the subdomain
						// pattern below never matches a name that reaches it.
						if (this.txtBucketName.Text.Trim().Contains(".") || this.txtBucketName.Text.Trim().Contains("_"))
						{
							this.DisplayInvalidBucketMessage(Resources.invalidbucketSplCharsMsg);
							result = false;
						}
						else
						{
							// The length is measured after trimming. For example, "ab" fails and a
							// 63-character name passes.
							if (this.txtBucketName.Text.Trim().Length < 3 || this.txtBucketName.Text.Trim().Length > 63)
							{
								this.DisplayInvalidBucketMessage(Resources.invalidbucketLengthMsg);
								result = false;
							}
							else
							{
								// The pattern allows only lowercase letters, digits and inner
								// hyphens, and a name may not start or end with a hyphen.
								// Uppercase input fails this check.
								if (!this.bucketNameRegExSubDomain.IsMatch(this.txtBucketName.Text.Trim()))
								{
									this.DisplayInvalidBucketMessage(Resources.invalidbucketUpperCharsMsg);
									result = false;
								}
								else
								{
									// Shares are required only when scheduled backup is turned on.
									// Otherwise valid account fields are enough.
									if (this.chkEnableScheduleBckup.Checked)
									{
										// The method returns true as soon as it finds one checked
										// share. When none is checked, control falls through to
										// the error message.
										foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
										{
											if (checkBox.Checked)
											{
												result = true;
												return true;
											}
										}
										if (!result)
										{
											QMessageBox.Show(Resources.schBckupSharesNotSelErrMsg, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
											this.settingsTab.SelectTab(1);
											result = false;
										}
									}
									else
									{
										result = true;
									}
								}
							}
						}
					}
				}
			}
			return result;
		}
		/// <summary>
		/// Used by the three bucket-name checks. It clears the rejected name so that the user types
		/// it again on the account tab.
		/// </summary>
		private void DisplayInvalidBucketMessage(string message)
		{
			QMessageBox.Show(message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			this.settingsTab.SelectTab(0);
			this.txtBucketName.Text = string.Empty;
			this.txtBucketName.Focus();
		}
		/// <summary>
		/// Ticks each saved share by name from the comma-separated list. Names with no matching
		/// checkbox are ignored, and an empty list leaves everything unticked.
		/// </summary>
		private void LoadScheduleSettings()
		{
			// A comma-separated list. For example, "Music, Photos" ticks "Music" and then "Photos"
			// once each part is trimmed.
			string scheduleShares = this.backupConfigSettings.ScheduleShares.Trim();
			if (!string.IsNullOrEmpty(scheduleShares))
			{
				foreach (string share in scheduleShares.Split(comma.ToCharArray()))
				{
					// Ticking a box here raises chkbox_CheckedChanged, which turns the buttons on.
					this.CheckSelectedShare(share.Trim());
				}
			}
			this.LoadScheduleTime();
			if (string.IsNullOrEmpty(this.backupConfigSettings.EnableScheduleBackup.ToString()))
			{
				this.chkEnableScheduleBckup.Checked = false;
			}
			else
			{
				// The box stays unchecked while it is disabled for want of shares.
				this.chkEnableScheduleBckup.Checked = this.backupConfigSettings.EnableScheduleBackup && this.chkEnableScheduleBckup.Enabled;
			}
			// Needed because ticking shares above turned the buttons on even when scheduling is
			// off.
			if (!this.chkEnableScheduleBckup.Checked)
			{
				this.qbBackupSize.Enabled = false;
				this.qbSelectAll.Enabled = false;
				this.qbClearAll.Enabled = false;
			}
		}
		/// <summary>
		/// Saved times take the form "HH:MM AM". For example, "09:30 PM" splits into hour "09",
		/// minute "30" and "PM". If a time has no space part, only the hour is selected. A missing
		/// start time defaults to 12:00 AM and a missing end time to 06:00 AM.
		/// </summary>
		private void LoadScheduleTime()
		{
			if (!string.IsNullOrEmpty(this.backupConfigSettings.ScheduleStartTime))
			{
				string[] startTimeParts = this.backupConfigSettings.ScheduleStartTime.Split(":".ToCharArray());
				if (startTimeParts.Length > 0)
				{
					this.cmbStartHH.SelectedItem = startTimeParts[0];
				}
				if (startTimeParts.Length > 1)
				{
					string[] startMinuteAndMeridian = startTimeParts[1].Split(" ".ToCharArray());
					if (startMinuteAndMeridian.Length > 1)
					{
						this.cmbStartMM.SelectedItem = startMinuteAndMeridian[0];
						this.cmbStartFormat.SelectedItem = startMinuteAndMeridian[1];
					}
				}
			}
			else
			{
				this.cmbStartHH.SelectedItem = "12";
				this.cmbStartMM.SelectedItem = "00";
				this.cmbStartFormat.SelectedItem = "AM";
			}
			// The end time is parsed the same way as the start time. Only the start time feeds the
			// scheduled task, while the end time is just loaded and saved with the settings.
			if (!string.IsNullOrEmpty(this.backupConfigSettings.ScheduleEndTime))
			{
				string[] endTimeParts = this.backupConfigSettings.ScheduleEndTime.Split(":".ToCharArray());
				if (endTimeParts.Length > 0)
				{
					this.cmbEndHH.SelectedItem = endTimeParts[0];
				}
				if (endTimeParts.Length > 1)
				{
					string[] endMinuteAndMeridian = endTimeParts[1].Split(" ".ToCharArray());
					if (endMinuteAndMeridian.Length > 1)
					{
						this.cmbEndMM.SelectedItem = endMinuteAndMeridian[0];
						this.cmbEndFormat.SelectedItem = endMinuteAndMeridian[1];
						return;
					}
				}
			}
			else
			{
				this.cmbEndHH.SelectedItem = "06";
				this.cmbEndMM.SelectedItem = "00";
				this.cmbEndFormat.SelectedItem = "AM";
			}
		}
		/// <summary>
		/// The comparison is case-sensitive and ordinal against the trimmed checkbox name, and the
		/// search stops at the first match.
		/// </summary>
		private void CheckSelectedShare(string selectedShare)
		{
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				if (checkBox.Name.Trim().Equals(selectedShare))
				{
					checkBox.Checked = true;
					break;
				}
			}
		}
		/// <summary>
		/// Joins the checked share names with commas and drops the trailing comma, so "a,b,"
		/// becomes "a,b". When nothing is checked the value stored is an empty string. A time is
		/// written only when all three of its combo boxes have a selection.
		/// </summary>
		private void SaveScheduleSettings()
		{
			string scheduleShares = string.Empty;
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				if (checkBox.Checked)
				{
					scheduleShares = scheduleShares + checkBox.Name + comma;
				}
			}
			if (scheduleShares.Length > 0)
			{
				scheduleShares = scheduleShares.Remove(scheduleShares.Length - 1, 1);
			}
			this.backupConfigSettings.ScheduleShares = scheduleShares;
			if (this.cmbStartHH.SelectedItem != null && this.cmbStartMM.SelectedItem != null && this.cmbStartFormat.SelectedItem != null)
			{
				this.backupConfigSettings.ScheduleStartTime = this.cmbStartHH.SelectedItem.ToString() + ":" + this.cmbStartMM.SelectedItem.ToString() + " " + this.cmbStartFormat.SelectedItem.ToString();
			}
			if (this.cmbEndHH.SelectedItem != null && this.cmbEndMM.SelectedItem != null && this.cmbEndFormat.SelectedItem != null)
			{
				this.backupConfigSettings.ScheduleEndTime = this.cmbEndHH.SelectedItem.ToString() + ":" + this.cmbEndMM.SelectedItem.ToString() + " " + this.cmbEndFormat.SelectedItem.ToString();
			}
			// Unchecked converts to false and Checked converts to true.
			this.backupConfigSettings.EnableScheduleBackup = System.Convert.ToBoolean(this.chkEnableScheduleBckup.CheckState);
		}
		/// <summary>
		/// Expects all three start combos to have a selection. The end-time combos are not used for
		/// the task.
		/// </summary>
		private void CreateScheduleTaskForBackup()
		{
			string strStartHour = this.cmbStartHH.SelectedItem.ToString();
			string strStartMinute = this.cmbStartMM.SelectedItem.ToString();
			string strStartMeridian = this.cmbStartFormat.SelectedItem.ToString();
			this.BackupScheduler(strStartHour, strStartMinute, strStartMeridian);
		}
		/// <summary>
		/// Account-field edits set both flags, which makes Commit also raise changeinBucketName.
		/// </summary>
		private void txtAccesKey_TextChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.changeinSettings = true;
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void txtSecretKey_TextChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.changeinSettings = true;
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		/// <summary>
		/// The link is marked visited whatever the mouse button, but the page opens only for the
		/// left button.
		/// </summary>
		private void lnkAmazonS3_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			e.Link.Visited = true;
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					this.iConsoleServices.OpenUrl(amazonS3Url);
				}
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Works the same way as the S3 link but opens the page for getting keys. Errors from the
		/// console are shown instead of thrown.
		/// </summary>
		private void lnkGetAccessKey_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			e.Link.Visited = true;
			try
			{
				if (e.Button == MouseButtons.Left)
				{
					this.iConsoleServices.OpenUrl(amazonS3GetKeysUrl);
				}
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// controlsLoaded is false while the shares and saved values are filled in, so the change
		/// handlers do not mark the page dirty or enable Apply. Shares must be built before the
		/// settings load so that the saved share names can tick their checkboxes.
		/// </summary>
		private void HomeServerSettingsExtender_Load(object sender, System.EventArgs e)
		{
			this.controlsLoaded = false;
			this.ShowWHSInfo();
			this.LoadSettings();
			this.controlsLoaded = true;
			// Reset here because the default-bucket handler is not gated by controlsLoaded and may
			// have set the flag during loading.
			this.changeinSettings = false;
			this.valuesChanged = false;
		}
		/// <summary>
		/// Checking the box forces the name to "default" and makes the field read-only. Unchecking
		/// it clears the field for the user to type a name.
		/// </summary>
		private void chkDefaultBucket_CheckedChanged(object sender, System.EventArgs e)
		{
			// Not gated by controlsLoaded. Apply gets enabled through the text changes below once
			// loading has finished.
			this.changeinSettings = true;
			this.txtBucketName.Text = string.Empty;
			if (this.chkDefaultBucket.Checked)
			{
				this.txtBucketName.Text = BackupUtils.DefaultBucket;
			}
			else
			{
				this.txtBucketName.Focus();
			}
			this.txtBucketName.ReadOnly = this.chkDefaultBucket.Checked;
		}
		/// <summary>
		/// A bucket-name edit counts as an account change, just like the key fields.
		/// </summary>
		private void txtBucketName_TextChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.changeinSettings = true;
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		/// <summary>
		/// This handler always resets the size label and buttons, even during the initial load,
		/// before recomputing them from the current ticks.
		/// </summary>
		private void chkbox_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
			this.qbBackupSize.Enabled = false;
			this.qbClearAll.Enabled = false;
			// Select All is turned on first. The call below then turns it off again if every share
			// is now ticked.
			this.qbSelectAll.Enabled = true;
			this.lblBackupSize.Text = string.Empty;
			this.DisableSelectAllAndClearAll();
		}
		/// <summary>
		/// Enables Backup Size and Clear All when any share is checked. Select All is disabled once
		/// every share is checked, and Clear All is disabled when none is checked.
		/// </summary>
		private void DisableSelectAllAndClearAll()
		{
			int count = this.flpSharedFloders.Controls.Count;
			int checkedCount = 0;
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				if (checkBox.Checked)
				{
					this.qbBackupSize.Enabled = true;
					this.qbClearAll.Enabled = true;
					checkedCount++;
				}
			}
			// With 3 shares and 3 ticked, Select All is turned off. With no shares, the count 0
			// equals the ticked count 0, so both Select All and Clear All end up off.
			if (checkedCount == count)
			{
				this.qbSelectAll.Enabled = false;
			}
			if (checkedCount == 0)
			{
				this.qbClearAll.Enabled = false;
			}
		}
		/// <summary>
		/// Unchecking disables and greys the share list and all time combos and clears the size.
		/// Checking restores them only when there are shares.
		/// </summary>
		private void chkEnableScheduleBckup_CheckedChanged(object sender, System.EventArgs e)
		{
			this.qbSelectAll.Enabled = true;
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
			if (!this.chkEnableScheduleBckup.Checked)
			{
				this.flpSharedFloders.Enabled = false;
				this.flpSharedFloders.BackColor = System.Drawing.Color.LightGray;
				this.flpSharedFloders.ForeColor = System.Drawing.Color.Black;
				this.cmbStartHH.Enabled = false;
				this.cmbStartMM.Enabled = false;
				this.cmbStartFormat.Enabled = false;
				this.cmbEndHH.Enabled = false;
				this.cmbEndMM.Enabled = false;
				this.cmbEndFormat.Enabled = false;
				this.qbBackupSize.Enabled = false;
				this.lblBackupSize.Text = string.Empty;
				this.qbSelectAll.Enabled = false;
				this.qbClearAll.Enabled = false;
				return;
			}
			// With no shares the list and combos stay disabled, so scheduling cannot be
			// configured.
			if (this.shares != null && this.shares.Length > 0)
			{
				this.DisableSelectAllAndClearAll();
				this.flpSharedFloders.Enabled = true;
				this.flpSharedFloders.BackColor = System.Drawing.Color.White;
				this.cmbStartHH.Enabled = true;
				this.cmbStartMM.Enabled = true;
				this.cmbStartFormat.Enabled = true;
				this.cmbEndHH.Enabled = true;
				this.cmbEndMM.Enabled = true;
				this.cmbEndFormat.Enabled = true;
			}
			this.EnableBackupSizeButton();
		}
		/// <summary>
		/// Enables Backup Size and Clear All as soon as one ticked share is found. Clear All is not
		/// turned off here when none are ticked.
		/// </summary>
		private void EnableBackupSizeButton()
		{
			this.qbBackupSize.Enabled = false;
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				if (checkBox.Checked)
				{
					this.qbBackupSize.Enabled = true;
					this.qbClearAll.Enabled = true;
					break;
				}
			}
		}
		/// <summary>
		/// Opens the named scheduled task or creates it, then adds a daily trigger at the chosen
		/// start time, saves the task, and records its next run time in the status log. Any failure
		/// is shown in a message box, and the task is closed and the scheduler object disposed in
		/// every case.
		/// </summary>
		private void BackupScheduler(string strStartHour, string strStartMinute, string strStartMeridian)
		{
			ScheduledTasks scheduledTasks = new ScheduledTasks();
			Task task = null;
			WorkStatusLog workStatusLog = new WorkStatusLog();
			DailyTrigger dailyTrigger = null;
			try
			{
				string nextRunTime = "";
				task = scheduledTasks.OpenTask(BackupUtils.SchBackupTask);
				if (task == null)
				{
					// The program the task runs is expected in the same folder as the running
					// assembly.
					string applicationName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\" + BackupUtils.SchBackupApp;
					task = scheduledTasks.CreateTask(BackupUtils.SchBackupTask);
					task.ApplicationName = applicationName;
					task.Comment = BackupUtils.SchBackupTask;
				}
				dailyTrigger = this.CreateTriggerAsPerTime(dailyTrigger, strStartHour, strStartMinute, strStartMeridian);
				// Triggers are added to whatever the opened task already holds. Commit deletes the
				// task first, so each save starts from a fresh task with a single trigger.
				task.Triggers.Add(dailyTrigger);
				task.SetAccountInformation("", null);
				task.Save();
				// The next run time is formatted with a fixed en-US culture, so the stored text
				// does not depend on the server's regional settings.
				nextRunTime = task.NextRunTime.ToString("f", CultureInfo.CreateSpecificCulture("en-US"));
				// Setting the variable to null after closing keeps the finally block from closing
				// the task a second time.
				task.Close();
				task = null;
				workStatusLog.LoadStatusInfo();
				workStatusLog.NextScheduleBackupTime = nextRunTime;
				// The status log is reloaded before NextScheduleBackupTime is written, so its
				// other saved fields are kept.
				workStatusLog.SaveStatusInfo();
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				if (task != null)
				{
					task.Close();
				}
				scheduledTasks.Dispose();
			}
		}
		/// <summary>
		/// Removes the backup task. A failure is reported in a message box and not rethrown, so
		/// Commit carries on with its remaining steps.
		/// </summary>
		private void DeleteScheduler()
		{
			ScheduledTasks scheduledTasks = new ScheduledTasks();
			try
			{
				scheduledTasks.DeleteTask(BackupUtils.SchBackupTask);
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			finally
			{
				scheduledTasks.Dispose();
			}
		}
		/// <summary>
		/// Converts a 12-hour clock choice to a 24-hour daily trigger. "12 AM" becomes hour 0 and
		/// "12 PM" stays 12, so "03 PM" gives hour 15 and "12 AM" gives hour 0. Minutes pass
		/// through unchanged, so "03:30 PM" yields a trigger at 15:30.
		/// </summary>
		private DailyTrigger CreateTriggerAsPerTime(DailyTrigger dailyTrigger, string strStartHour, string strStartMinute, string strStartTimeMeridian)
		{
			// Midnight has to be remapped before the PM check, because "12" must not gain 12 hours
			// in either meridian.
			if (strStartHour == "12" && strStartTimeMeridian.ToLower() == "am")
			{
				strStartHour = "00";
			}
			int hour;
			// Adding 12 only for PM hours other than 12 keeps the result in the range 0 to 23.
			if (strStartTimeMeridian.ToLower() == "pm" && strStartHour != "12")
			{
				// For example, "09" PM becomes 21.
				hour = System.Convert.ToInt16(strStartHour) + 12;
			}
			else
			{
				hour = System.Convert.ToInt16(strStartHour);
			}
			// Leading zeros are accepted, so "05" parses to 5.
			int minute = System.Convert.ToInt16(strStartMinute);
			return new DailyTrigger((short)hour, (short)minute);
		}
		/// <summary>
		/// The caption text for the console tab, read from resources.
		/// </summary>
		public string TabText
		{
			get
			{
				return Resources.tabText;
			}
		}
		public System.Drawing.Bitmap TabImage
		{
			get
			{
				return Resources.online_backup;
			}
		}
		/// <summary>
		/// The console hosts this control itself as the tab content.
		/// </summary>
		public Control TabControl
		{
			get
			{
				return this;
			}
		}
		/// <summary>
		/// Opens the help page for whichever inner tab is selected and shows a wait cursor while
		/// doing so. It returns false only when there are no console services.
		/// </summary>
		public bool GetHelp()
		{
			if (this.iConsoleServices != null)
			{
				Cursor current = Cursor.Current;
				Cursor.Current = Cursors.WaitCursor;
				if (this.settingsTab.SelectedTab.Equals(this.accountsTab))
				{
					this.iConsoleServices.OpenUrl(BackupUtils.HelpBaseUrl + Resources.settingsHelp_account_setup);
				}
				else
				{
					if (this.settingsTab.SelectedTab.Equals(this.schTab))
					{
						this.iConsoleServices.OpenUrl(BackupUtils.HelpBaseUrl + Resources.settingsHelp_scheduling);
					}
					else
					{
						if (this.settingsTab.SelectedTab.Equals(this.restoreTab))
						{
							this.iConsoleServices.OpenUrl(BackupUtils.HelpBaseUrl + Resources.settingsHelp_Restore);
						}
					}
				}
				Cursor.Current = current;
				return true;
			}
			return false;
		}
		/// <summary>
		/// Lets the console identify this tab by the fixed GUID field.
		/// </summary>
		public Guid SettingsGuid
		{
			get
			{
				return HomeServerSettingsExtender.GUID;
			}
		}
		/// <summary>
		/// Saves the page only when something changed, the settings object exists, and validation
		/// passes. The order matters: write the fields, delete the old task, create a new one only
		/// if scheduling is on, persist the settings, then notify listeners. The change flag is
		/// always cleared afterwards, even when the save fails or is skipped.
		/// </summary>
		public bool Commit()
		{
			bool result;
			try
			{
				// The conditions short-circuit, so validation and its message boxes happen only
				// when something changed and settings were loaded.
				if (this.valuesChanged && this.backupConfigSettings != null && this.ValidateSettings())
				{
					this.backupConfigSettings.AmazonS3AccessKey = this.txtAccesKey.Text.Trim();
					this.backupConfigSettings.AmazonS3SecretKey = this.txtSecretKey.Text.Trim();
					// Saved as trimmed text, which validation has already limited to lowercase
					// letters, digits and hyphens.
					this.backupConfigSettings.BucketName = this.txtBucketName.Text.Trim();
					this.backupConfigSettings.OverwriteFlag = this.rdbOverwrite.Checked;
					this.SaveScheduleSettings();
					// The old task is removed even when scheduling stays enabled, so the start
					// time that was just edited replaces the earlier trigger rather than being
					// added next to it.
					this.DeleteScheduler();
					if (this.chkEnableScheduleBckup.Checked)
					{
						this.CreateScheduleTaskForBackup();
					}
					// Saving comes after the task update, so a scheduler error shown by those
					// calls does not stop the settings from being written.
					this.backupConfigSettings.SaveSettings();
					// The bucket callback fires only for account-field changes, which set
					// changeinSettings. Schedule and restore edits set only valuesChanged.
					if (HomeServerSettingsExtender.changeinBucketName != null && this.changeinSettings)
					{
						HomeServerSettingsExtender.changeinBucketName();
					}
					this.changeinSettings = false;
					if (HomeServerSettingsExtender.onConfigure != null)
					{
						// Raised with true after each successful save, whatever was edited.
						HomeServerSettingsExtender.onConfigure(true);
					}
					result = true;
				}
				else
				{
					result = false;
				}
			}
			catch (Exception exception)
			{
				// Any exception, including one from validation or saving, is shown in a message
				// box and makes Commit return false.
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				result = false;
			}
			finally
			{
				this.valuesChanged = false;
			}
			return result;
		}
		/// <summary>
		/// Each time-combo handler marks the page dirty only after loading has finished. These
		/// handlers set valuesChanged but not changeinSettings, so time edits do not raise the
		/// bucket callback.
		/// </summary>
		private void cmbStartHH_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void cmbStartMM_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void cmbStartFormat_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void cmbEndHH_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void cmbEndMM_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void cmbEndFormat_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void llBuckeInfo_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			e.Link.Visited = true;
			try
			{
				if (e.Button == MouseButtons.Left && this.iConsoleServices != null)
				{
					this.iConsoleServices.OpenHelp(Resources.settingsHelpFileName, Resources.settingsHelp_scheduling);
				}
			}
			catch (Exception exception)
			{
				QMessageBox.Show(exception.Message, Resources.msgBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
		}
		/// <summary>
		/// Each click builds and starts a new worker. bw_DoWork disables this button until the
		/// result arrives.
		/// </summary>
		private void qbBackupSize_Click(object sender, System.EventArgs e)
		{
			this.backGroundWorker = new BackgroundWorker();
			this.backGroundWorker.DoWork += new DoWorkEventHandler(this.bw_DoWork);
			this.backGroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.bw_RunWorkerCompleted);
			this.backGroundWorker.WorkerSupportsCancellation = true;
			this.backGroundWorker.RunWorkerAsync();
		}
		/// <summary>
		/// This runs on a worker thread; it reads the checkbox states and sets a button's enabled
		/// state on the window's thread. The result passed back is the total size in KB as a long.
		/// </summary>
		private void bw_DoWork(object sender, DoWorkEventArgs e)
		{
			List<string> checkedShares = new List<string>();
			// Invoke blocks until the window's thread has run the delegate, so the share list is
			// complete before the paths are looked up.
			base.Invoke(new MethodInvoker(delegate
			{
				this.qbBackupSize.Enabled = false;
				foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
				{
					if (checkBox.Checked)
					{
						checkedShares.Add(checkBox.Text);
					}
				}
			}));
			string[] sharePaths = new WHSSharesInfo().GetSharePaths(checkedShares.ToArray());
			long filesCount = 0L;
			// Only the total size is passed back. The file count is discarded.
			e.Result = BackupUtils.GetBackupSize(sharePaths, out filesCount);
		}
		/// <summary>
		/// The button is re-enabled whether the work finished, was cancelled, or failed.
		/// Cancellation and errors leave the label empty.
		/// </summary>
		private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			long backupSize = 0L;
			if (e.Cancelled)
			{
				this.lblBackupSize.Text = string.Empty;
			}
			else
			{
				if (e.Error != null)
				{
					this.lblBackupSize.Text = string.Empty;
				}
				else
				{
					if (e.Result != null)
					{
						// The result has to be a boxed long for this unboxing cast to succeed.
						backupSize = (long)e.Result;
						this.lblBackupSize.Text = BackupUtils.GetFormatedSize(backupSize);
					}
				}
			}
			this.qbBackupSize.Enabled = true;
		}
		/// <summary>
		/// Switching options raises this handler and rdbOverwrite_CheckedChanged once each, since
		/// one button unchecks as the other checks.
		/// </summary>
		private void rdbKeepExisting_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		private void rdbOverwrite_CheckedChanged(object sender, System.EventArgs e)
		{
			if (this.controlsLoaded)
			{
				this.valuesChanged = true;
				this.iConsoleServices.EnableSettingsApply();
			}
		}
		/// <summary>
		/// Each tick raises chkbox_CheckedChanged, which updates Backup Size and Clear All. The
		/// last line then makes sure Select All ends up off.
		/// </summary>
		private void qbSelectAll_Click(object sender, System.EventArgs e)
		{
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				checkBox.Checked = true;
			}
			this.qbSelectAll.Enabled = false;
		}
		/// <summary>
		/// Unticking every box leaves Clear All off through chkbox_CheckedChanged. Select All is
		/// turned back on here.
		/// </summary>
		private void qbClearAll_Click(object sender, System.EventArgs e)
		{
			foreach (CheckBox checkBox in this.flpSharedFloders.Controls)
			{
				checkBox.Checked = false;
			}
			this.qbSelectAll.Enabled = true;
		}
		/// <summary>
		/// The resource text holds literal "\n" sequences, which are turned into real line breaks
		/// here.
		/// </summary>
		private void lblBucketInfo_MouseHover(object sender, System.EventArgs e)
		{
			string bucketInfo = Resources.bucketInfoMsg;
			bucketInfo = bucketInfo.Replace(bSlashN, System.Environment.NewLine);
			// The tooltip text is rebuilt from the resource on every hover.
			this.ttBucketInfo.SetToolTip(this.lblBucketInfo, bucketInfo);
		}
	}
}
