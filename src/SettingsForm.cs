/*
 * A settings dialog for the piano app that fills its sound and skin lists from subfolders next to
 * the executable. It exposes the user's choices as properties that read and write the controls
 * directly. On the Device tab it reads and edits registry values for pinch and multitouch support.
 * The Recorder tab saves and loads recordings through a recorder object handed in by the caller.
 * The Ok and Cancel menu items only set DialogResult, so callers read the properties after the
 * dialog returns.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using Microsoft.Win32;

namespace SimplePiano
{
    public class SettingsForm : Form
    {
        /// <summary>
        /// Owns inputPanel1 (created with this container), so disposing the form also releases the
        /// input panel.
        /// </summary>
        private IContainer components;
        private MainMenu mainMenu1;
        private TabControl tabControl;
        private TabPage tpSound;
        private ListBox lbSounds;
        private TabPage tpAbout;
        private PictureBox pictureBox1;
        private LinkLabel lblUpdates;
        private LinkLabel lblSkin;
        private TabPage tpMultitouch;
        private Label label1;
        private Button btnRegisterMT;
        private TextBox tbInterval;
        private Button btnUnregisterMT;
        private Button btnSet;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel1;
        private TextBox tbVibrationLength;
        private Label label2;
        private CheckBox cbVibrate;
        private Label label3;
        private Label label4;
        private ComboBox cbInstrumentType;
        private TabPage tpRecorder;
        private Button btnSavePlayback;
        private Button btnLoadPlayback;
        private CheckBox cbRecordMode;
        private TabPage tpSkin;
        private Label label5;
        private ListBox lbSkins;
        private Label lblVersion;
        private Label label6;
        private MenuItem mnuOk;
        private TextBox tbVibrationIndex;
        private Label label7;
        private Label label8;
        private TextBox tbPolyphony;
        private TrackBar tkbPolyphony;
        private MenuItem mnuCancel;

        /// <summary>
        /// Releases the container only on explicit disposal (disposing true), not from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree and wires every event handler, so a renamed handler must be
        /// renamed here too. Layout stays suspended until all properties are set. The two vibration
        /// text boxes start disabled until the vibrate box or VibrationLength enables them. The
        /// combo's item order (Memory, Disk) is what InstrumentType's index offset relies on. The
        /// polyphony trackbar has Minimum 1 and keeps the default Maximum of 10.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.mnuCancel = new System.Windows.Forms.MenuItem();
            this.mnuOk = new System.Windows.Forms.MenuItem();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tpSound = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.lbSounds = new System.Windows.Forms.ListBox();
            this.tpSkin = new System.Windows.Forms.TabPage();
            this.label5 = new System.Windows.Forms.Label();
            this.lbSkins = new System.Windows.Forms.ListBox();
            this.tpMultitouch = new System.Windows.Forms.TabPage();
            this.tbPolyphony = new System.Windows.Forms.TextBox();
            this.tkbPolyphony = new System.Windows.Forms.TrackBar();
            this.label8 = new System.Windows.Forms.Label();
            this.tbVibrationIndex = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cbInstrumentType = new System.Windows.Forms.ComboBox();
            this.tbVibrationLength = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cbVibrate = new System.Windows.Forms.CheckBox();
            this.btnSet = new System.Windows.Forms.Button();
            this.btnUnregisterMT = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRegisterMT = new System.Windows.Forms.Button();
            this.tbInterval = new System.Windows.Forms.TextBox();
            this.tpRecorder = new System.Windows.Forms.TabPage();
            this.btnSavePlayback = new System.Windows.Forms.Button();
            this.btnLoadPlayback = new System.Windows.Forms.Button();
            this.cbRecordMode = new System.Windows.Forms.CheckBox();
            this.tpAbout = new System.Windows.Forms.TabPage();
            this.lblVersion = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.lblUpdates = new System.Windows.Forms.LinkLabel();
            this.lblSkin = new System.Windows.Forms.LinkLabel();
            this.label6 = new System.Windows.Forms.Label();
            this.inputPanel1 = new Microsoft.WindowsCE.Forms.InputPanel(this.components);
            this.tabControl.SuspendLayout();
            this.tpSound.SuspendLayout();
            this.tpSkin.SuspendLayout();
            this.tpMultitouch.SuspendLayout();
            this.tpRecorder.SuspendLayout();
            this.tpAbout.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu1.MenuItems.Add(this.mnuCancel);
            this.mainMenu1.MenuItems.Add(this.mnuOk);
            // 
            // mnuCancel
            // 
            this.mnuCancel.Text = "Cancel";
            this.mnuCancel.Click += new System.EventHandler(this.mnuCancel_Click);
            // 
            // mnuOk
            // 
            this.mnuOk.Text = "Ok";
            this.mnuOk.Click += new System.EventHandler(this.mnuOk_Click);
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tpSound);
            this.tabControl.Controls.Add(this.tpSkin);
            this.tabControl.Controls.Add(this.tpMultitouch);
            this.tabControl.Controls.Add(this.tpRecorder);
            this.tabControl.Controls.Add(this.tpAbout);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.tabControl.Location = new System.Drawing.Point(0, 0);
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.Size = new System.Drawing.Size(240, 268);
            this.tabControl.TabIndex = 76;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tpSound
            // 
            this.tpSound.Controls.Add(this.label3);
            this.tpSound.Controls.Add(this.lbSounds);
            this.tpSound.Location = new System.Drawing.Point(0, 0);
            this.tpSound.Name = "tpSound";
            this.tpSound.Size = new System.Drawing.Size(240, 235);
            this.tpSound.Text = "Sound";
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.label3.Location = new System.Drawing.Point(7, 4);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(226, 28);
            this.label3.Text = "Available Sounds:";
            // 
            // lbSounds
            // 
            this.lbSounds.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbSounds.BackColor = System.Drawing.Color.White;
            this.lbSounds.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lbSounds.Location = new System.Drawing.Point(7, 35);
            this.lbSounds.Name = "lbSounds";
            this.lbSounds.Size = new System.Drawing.Size(226, 163);
            this.lbSounds.TabIndex = 22;
            // 
            // tpSkin
            // 
            this.tpSkin.Controls.Add(this.label5);
            this.tpSkin.Controls.Add(this.lbSkins);
            this.tpSkin.Location = new System.Drawing.Point(0, 0);
            this.tpSkin.Name = "tpSkin";
            this.tpSkin.Size = new System.Drawing.Size(240, 235);
            this.tpSkin.Text = "Skin";
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.label5.Location = new System.Drawing.Point(7, 10);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(226, 28);
            this.label5.Text = "Available Skins:";
            // 
            // lbSkins
            // 
            this.lbSkins.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lbSkins.BackColor = System.Drawing.Color.White;
            this.lbSkins.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Regular);
            this.lbSkins.Location = new System.Drawing.Point(7, 41);
            this.lbSkins.Name = "lbSkins";
            this.lbSkins.Size = new System.Drawing.Size(226, 117);
            this.lbSkins.TabIndex = 24;
            // 
            // tpMultitouch
            // 
            this.tpMultitouch.Controls.Add(this.tbPolyphony);
            this.tpMultitouch.Controls.Add(this.tkbPolyphony);
            this.tpMultitouch.Controls.Add(this.label8);
            this.tpMultitouch.Controls.Add(this.tbVibrationIndex);
            this.tpMultitouch.Controls.Add(this.label7);
            this.tpMultitouch.Controls.Add(this.label4);
            this.tpMultitouch.Controls.Add(this.cbInstrumentType);
            this.tpMultitouch.Controls.Add(this.tbVibrationLength);
            this.tpMultitouch.Controls.Add(this.label2);
            this.tpMultitouch.Controls.Add(this.cbVibrate);
            this.tpMultitouch.Controls.Add(this.btnSet);
            this.tpMultitouch.Controls.Add(this.btnUnregisterMT);
            this.tpMultitouch.Controls.Add(this.label1);
            this.tpMultitouch.Controls.Add(this.btnRegisterMT);
            this.tpMultitouch.Controls.Add(this.tbInterval);
            this.tpMultitouch.Location = new System.Drawing.Point(0, 0);
            this.tpMultitouch.Name = "tpMultitouch";
            this.tpMultitouch.Size = new System.Drawing.Size(240, 235);
            this.tpMultitouch.Text = "Device";
            // 
            // tbPolyphony
            // 
            this.tbPolyphony.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tbPolyphony.Location = new System.Drawing.Point(206, 174);
            this.tbPolyphony.Name = "tbPolyphony";
            this.tbPolyphony.Size = new System.Drawing.Size(27, 21);
            this.tbPolyphony.TabIndex = 94;
            this.tbPolyphony.TextChanged += new System.EventHandler(this.tbPolyphony_TextChanged);
            this.tbPolyphony.GotFocus += new System.EventHandler(this.textBoxGotFocus);
            this.tbPolyphony.LostFocus += new System.EventHandler(this.textBoxLostFocus);
            // 
            // tkbPolyphony
            // 
            this.tkbPolyphony.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.tkbPolyphony.Location = new System.Drawing.Point(96, 174);
            this.tkbPolyphony.Minimum = 1;
            this.tkbPolyphony.Name = "tkbPolyphony";
            this.tkbPolyphony.Size = new System.Drawing.Size(104, 20);
            this.tkbPolyphony.TabIndex = 93;
            this.tkbPolyphony.TickStyle = System.Windows.Forms.TickStyle.TopLeft;
            this.tkbPolyphony.Value = 1;
            this.tkbPolyphony.ValueChanged += new System.EventHandler(this.tkbPolyphony_ValueChanged);
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(7, 174);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(66, 20);
            this.label8.Text = "Polyphony";
            // 
            // tbVibrationIndex
            // 
            this.tbVibrationIndex.Enabled = false;
            this.tbVibrationIndex.Location = new System.Drawing.Point(96, 146);
            this.tbVibrationIndex.Name = "tbVibrationIndex";
            this.tbVibrationIndex.Size = new System.Drawing.Size(137, 21);
            this.tbVibrationIndex.TabIndex = 85;
            this.tbVibrationIndex.GotFocus += new System.EventHandler(this.textBoxGotFocus);
            this.tbVibrationIndex.LostFocus += new System.EventHandler(this.textBoxLostFocus);
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(7, 147);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(66, 20);
            this.label7.Text = "LED index";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(7, 202);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(101, 24);
            this.label4.Text = "Instrument Type";
            this.label4.Visible = false;
            // 
            // cbInstrumentType
            // 
            this.cbInstrumentType.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.cbInstrumentType.Items.Add("Memory");
            this.cbInstrumentType.Items.Add("Disk");
            this.cbInstrumentType.Location = new System.Drawing.Point(114, 200);
            this.cbInstrumentType.Name = "cbInstrumentType";
            this.cbInstrumentType.Size = new System.Drawing.Size(119, 22);
            this.cbInstrumentType.TabIndex = 81;
            this.cbInstrumentType.Visible = false;
            // 
            // tbVibrationLength
            // 
            this.tbVibrationLength.Enabled = false;
            this.tbVibrationLength.Location = new System.Drawing.Point(96, 119);
            this.tbVibrationLength.Name = "tbVibrationLength";
            this.tbVibrationLength.Size = new System.Drawing.Size(137, 21);
            this.tbVibrationLength.TabIndex = 78;
            this.tbVibrationLength.GotFocus += new System.EventHandler(this.textBoxGotFocus);
            this.tbVibrationLength.LostFocus += new System.EventHandler(this.textBoxLostFocus);
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(7, 120);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 20);
            this.label2.Text = "Vibration delay";
            // 
            // cbVibrate
            // 
            this.cbVibrate.Location = new System.Drawing.Point(7, 98);
            this.cbVibrate.Name = "cbVibrate";
            this.cbVibrate.Size = new System.Drawing.Size(85, 20);
            this.cbVibrate.TabIndex = 77;
            this.cbVibrate.Text = "Vibrate";
            this.cbVibrate.CheckStateChanged += new System.EventHandler(this.cbVibrate_CheckStateChanged);
            // 
            // btnSet
            // 
            this.btnSet.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSet.Location = new System.Drawing.Point(190, 7);
            this.btnSet.Name = "btnSet";
            this.btnSet.Size = new System.Drawing.Size(43, 28);
            this.btnSet.TabIndex = 4;
            this.btnSet.Text = "Set";
            this.btnSet.Click += new System.EventHandler(this.btnSet_Click);
            // 
            // btnUnregisterMT
            // 
            this.btnUnregisterMT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnUnregisterMT.Location = new System.Drawing.Point(73, 42);
            this.btnUnregisterMT.Name = "btnUnregisterMT";
            this.btnUnregisterMT.Size = new System.Drawing.Size(82, 28);
            this.btnUnregisterMT.TabIndex = 3;
            this.btnUnregisterMT.Text = "Unregister";
            this.btnUnregisterMT.Click += new System.EventHandler(this.btnUnregisterMT_Click);
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(7, 8);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(116, 31);
            this.label1.Text = "Pinch finger interval\r\n(default: 300)";
            // 
            // btnRegisterMT
            // 
            this.btnRegisterMT.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRegisterMT.Location = new System.Drawing.Point(161, 42);
            this.btnRegisterMT.Name = "btnRegisterMT";
            this.btnRegisterMT.Size = new System.Drawing.Size(72, 28);
            this.btnRegisterMT.TabIndex = 1;
            this.btnRegisterMT.Text = "Register";
            this.btnRegisterMT.Click += new System.EventHandler(this.btnRegisterMT_Click);
            // 
            // tbInterval
            // 
            this.tbInterval.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.tbInterval.Location = new System.Drawing.Point(129, 7);
            this.tbInterval.Name = "tbInterval";
            this.tbInterval.Size = new System.Drawing.Size(55, 21);
            this.tbInterval.TabIndex = 0;
            this.tbInterval.GotFocus += new System.EventHandler(this.textBoxGotFocus);
            this.tbInterval.LostFocus += new System.EventHandler(this.textBoxLostFocus);
            // 
            // tpRecorder
            // 
            this.tpRecorder.Controls.Add(this.btnSavePlayback);
            this.tpRecorder.Controls.Add(this.btnLoadPlayback);
            this.tpRecorder.Controls.Add(this.cbRecordMode);
            this.tpRecorder.Location = new System.Drawing.Point(0, 0);
            this.tpRecorder.Name = "tpRecorder";
            this.tpRecorder.Size = new System.Drawing.Size(240, 235);
            this.tpRecorder.Text = "Recorder";
            // 
            // btnSavePlayback
            // 
            this.btnSavePlayback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSavePlayback.Location = new System.Drawing.Point(87, 212);
            this.btnSavePlayback.Name = "btnSavePlayback";
            this.btnSavePlayback.Size = new System.Drawing.Size(72, 20);
            this.btnSavePlayback.TabIndex = 3;
            this.btnSavePlayback.Text = "Save";
            this.btnSavePlayback.Click += new System.EventHandler(this.btnSavePlayback_Click);
            // 
            // btnLoadPlayback
            // 
            this.btnLoadPlayback.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnLoadPlayback.Location = new System.Drawing.Point(165, 212);
            this.btnLoadPlayback.Name = "btnLoadPlayback";
            this.btnLoadPlayback.Size = new System.Drawing.Size(72, 20);
            this.btnLoadPlayback.TabIndex = 2;
            this.btnLoadPlayback.Text = "Load";
            this.btnLoadPlayback.Click += new System.EventHandler(this.btnLoadPlayback_Click);
            // 
            // cbRecordMode
            // 
            this.cbRecordMode.Location = new System.Drawing.Point(7, 7);
            this.cbRecordMode.Name = "cbRecordMode";
            this.cbRecordMode.Size = new System.Drawing.Size(100, 20);
            this.cbRecordMode.TabIndex = 0;
            this.cbRecordMode.Text = "Record mode";
            // 
            // tpAbout
            // 
            this.tpAbout.Controls.Add(this.lblVersion);
            this.tpAbout.Controls.Add(this.pictureBox1);
            this.tpAbout.Controls.Add(this.lblUpdates);
            this.tpAbout.Controls.Add(this.lblSkin);
            this.tpAbout.Controls.Add(this.label6);
            this.tpAbout.Location = new System.Drawing.Point(0, 0);
            this.tpAbout.Name = "tpAbout";
            this.tpAbout.Size = new System.Drawing.Size(240, 235);
            this.tpAbout.Text = "About";
            // 
            // lblVersion
            // 
            this.lblVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblVersion.Location = new System.Drawing.Point(7, 54);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Size = new System.Drawing.Size(226, 20);
            this.lblVersion.Text = "4.0";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(7, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(32, 32);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // lblUpdates
            // 
            this.lblUpdates.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblUpdates.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Underline);
            this.lblUpdates.Location = new System.Drawing.Point(7, 141);
            this.lblUpdates.Name = "lblUpdates";
            this.lblUpdates.Size = new System.Drawing.Size(226, 49);
            this.lblUpdates.TabIndex = 76;
            this.lblUpdates.Text = "Check here for new updates / instruments";
            this.lblUpdates.Click += new System.EventHandler(this.lblUpdates_Click);
            // 
            // lblSkin
            // 
            this.lblSkin.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.lblSkin.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Underline);
            this.lblSkin.Location = new System.Drawing.Point(7, 190);
            this.lblSkin.Name = "lblSkin";
            this.lblSkin.Size = new System.Drawing.Size(226, 55);
            this.lblSkin.TabIndex = 77;
            this.lblSkin.Text = "Check here for new skins";
            this.lblSkin.Visible = false;
            this.lblSkin.Click += new System.EventHandler(this.lblSkin_Click);
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("Tahoma", 22F, System.Drawing.FontStyle.Bold);
            this.label6.Location = new System.Drawing.Point(38, 10);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(225, 44);
            this.label6.Text = "SimplePiano";
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.tabControl);
            this.Menu = this.mainMenu1;
            this.Name = "SettingsForm";
            this.Text = "Settings";
            this.tabControl.ResumeLayout(false);
            this.tpSound.ResumeLayout(false);
            this.tpSkin.ResumeLayout(false);
            this.tpMultitouch.ResumeLayout(false);
            this.tpRecorder.ResumeLayout(false);
            this.tpAbout.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// With no selected item, SelectedItem is null and the getter throws. The setter selects
        /// the first exact, case-sensitive match. An unknown name leaves the current selection
        /// unchanged.
        /// </summary>
        public string Skin
        {
            get
            {
                return lbSkins.SelectedItem.ToString();
            }
            set
            {
                for (int i = 0; i < lbSkins.Items.Count; i++)
                    if (lbSkins.Items[i].ToString() == value)
                    {
                        lbSkins.SelectedIndex = i;
                        break;
                    }
            }
        }

        /// <summary>
        /// Same rules as Skin, applied to the sound list.
        /// </summary>
        public string Sound
        {
            get
            {
                return lbSounds.SelectedItem.ToString();
            }
            set
            {
                for (int i = 0; i < lbSounds.Items.Count; i++)
                    if (lbSounds.Items[i].ToString() == value)
                    {
                        lbSounds.SelectedIndex = i;
                        break;
                    }
            }
        }

        /// <summary>
        /// -1 means vibration is off: the getter returns it when the box is unchecked or the text
        /// doesn't parse. For example, checked with "150" gives 150, and checked with "abc" gives
        /// -1. Changing cbVibrate.Checked in the setter also fires cbVibrate_CheckStateChanged,
        /// which sets the same Enabled flags.
        /// </summary>
        public int VibrationLength
        {
            get
            {
                int length = -1;
                if (cbVibrate.Checked)
                    try
                    {
                        length = Convert.ToInt32(tbVibrationLength.Text);
                    }
                    catch
                    {
                    }
                return length;
            }
            set
            {
                if (value < 0)
                {
                    tbVibrationIndex.Enabled = false;
                    tbVibrationLength.Enabled = false;
                    cbVibrate.Checked = false;
                }
                else
                {
                    cbVibrate.Checked = true;
                    tbVibrationLength.Enabled = true;
                    tbVibrationIndex.Enabled = true;
                    tbVibrationLength.Text = value.ToString();
                }
            }
        }

        /// <summary>
        /// Ignores the vibrate check box. Empty or non-numeric text gives -1.
        /// </summary>
        public int VibrationIndex
        {
            get
            {
                int val = -1;
                try
                {
                    val = Convert.ToInt32(tbVibrationIndex.Text);
                }
                catch (Exception) { }

                return val;

            }
            set
            {
                tbVibrationIndex.Text = value.ToString();
            }
        }

        /// <summary>
        /// Combo index and enum value differ by one: index 0 maps to value 1 and index 1 to value
        /// 2. With no selection (index -1) the getter returns 0. The setter with value 0 clears the
        /// selection, and values above 2 make SelectedIndex throw.
        /// </summary>
        public enmInstrumentType InstrumentType
        {
            get
            {
                return (enmInstrumentType)(cbInstrumentType.SelectedIndex + 1);
            }
            set
            {
                cbInstrumentType.SelectedIndex = (int)value - 1;
            }
        }

        public bool RecordMode
        {
            get
            {
                return cbRecordMode.Checked;
            }
            set
            {
                cbRecordMode.Checked = value;
            }
        }
        /// <summary>
        /// Set only through the write-only Recorder property. A recorder created by the Load button
        /// is reachable only through this field.
        /// </summary>
        CRecorder mRecorder;
        public CRecorder Recorder
        {
            set
            {
                mRecorder = value;
            }
        }

        /// <summary>
        /// The setter fires ValueChanged, which copies the value into tbPolyphony when it changes.
        /// A value outside the trackbar's Minimum to Maximum range makes the trackbar throw.
        /// </summary>
        public int PolyphonyCount
        {
            get
            {
                return tkbPolyphony.Value;
            }
            set
            {
                tkbPolyphony.Value = value;
            }
        }

        /// <summary>
        /// Throws if the Sounds or Skins folder is missing beside the executable, so the form
        /// cannot be built without them.
        /// </summary>
        public SettingsForm()
        {
            InitializeComponent();

            string exeName = System.Reflection.Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;

            lblVersion.Text = Assembly.GetExecutingAssembly().GetName().Version.ToString(2);

            string directory = System.IO.Path.GetDirectoryName(exeName);
            string[] subDirs = System.IO.Directory.GetDirectories(System.IO.Path.Combine(directory, "Sounds"));

            // Removes the directory prefix, one separator, "Sounds" (6 characters) and the
            // following separator, 8 in total. So "…\Sounds\Grand" becomes "Grand". The skins loop
            // uses 7 because "Skins" has 5 characters.
            foreach (string dir in subDirs)
                lbSounds.Items.Add(dir.Substring(directory.Length + 8));

            subDirs = System.IO.Directory.GetDirectories(System.IO.Path.Combine(directory, "Skins"));
            foreach (string dir in subDirs)
                lbSkins.Items.Add(dir.Substring(directory.Length + 7));
        }

        /// <summary>
        /// Reloads from the registry each time the Device tab is selected. Every control first goes
        /// to "N/A" and disabled, so if the parent key is missing, all of them stay off. The
        /// interval box is enabled only when the interval value exists.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (tabControl.TabPages[tabControl.SelectedIndex] == tpMultitouch)
            {
                tbInterval.Text = "N/A";
                tbInterval.Enabled = false;
                btnRegisterMT.Enabled = false;
                btnUnregisterMT.Enabled = false;
                btnSet.Enabled = false;

                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\");
                if (key != null)
                {
                    object val = key.GetValue("PinchFingerInterval");
                    if (val != null)
                        tbInterval.Text = ((int)val).ToString();
                    tbInterval.Enabled = (val != null);

                    key.Close();
                    key = Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\Pinch\WhiteList\SimplePiano");
                    val = null;
                    if (key != null)
                    {
                        val = key.GetValue("ProcName");
                        key.Close();
                    }

                    // Registration is judged by the ProcName value alone, which matches the
                    // Unregister button deleting only that value.
                    btnRegisterMT.Enabled = (val == null);
                    btnUnregisterMT.Enabled = (val != null);
                    btnSet.Enabled = (val != null);
                }
            }
        }

        private void lbSounds_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The whitelist key must already exist and is opened writable. CreateSubKey opens the
        /// app's subkey if it already exists and creates it otherwise, and ProcName is then
        /// overwritten.
        /// </summary>
        private void btnRegisterMT_Click(object sender, EventArgs e)
        {
             RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\Pinch\WhiteList", true);
             if (key != null)
             {
                 RegistryKey appKey = key.CreateSubKey("SimplePiano");
                 appKey.SetValue("ProcName", "SimplePiano.exe");
                 appKey.Close();
                 key.Close();
                 btnRegisterMT.Enabled = false;
                 btnUnregisterMT.Enabled = true;
                 btnSet.Enabled = true;

                 MessageBox.Show("SimplePiano was succeffully registered for multitouch events\nDevice must be rebooted for changes to take effect", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
             }
             else
                 MessageBox.Show("Error registering for multitouch events", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        private void btnUnregisterMT_Click(object sender, EventArgs e)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\Pinch\WhiteList", true);
            if (key != null)
            {
                RegistryKey appKey = key.OpenSubKey("SimplePiano",true);

                try
                {
                    // Only the value is removed and the subkey is kept. A missing subkey leaves
                    // appKey null, and the catch reports that as an error.
                    appKey.DeleteValue("ProcName", false);
                    appKey.Close();
                    MessageBox.Show("SimplePiano was succeffully unregistered from multitouch events\nDevice must be rebooted for changes to take effect", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
                    btnRegisterMT.Enabled = true;
                    btnUnregisterMT.Enabled = false;
                    btnSet.Enabled = false;
                }
                catch (Exception)
                {
                    // The buttons keep their state after a failure.
                    MessageBox.Show("Error unregistering from multitouch events", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
                    
                key.Close();
            }
            else
                MessageBox.Show("Error unregistering from multitouch events", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Writes to the parent key, opened writable. Text such as "300" is stored as the integer
        /// 300.
        /// </summary>
        private void btnSet_Click(object sender, EventArgs e)
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\HTC\TouchGL\", true);
            if (key != null)
            {

                int val = -1;
                // Text that does not parse keeps -1, which the check below rejects.
                try { val = Convert.ToInt32(tbInterval.Text); }
                catch { }
                // Negative numbers are rejected. The key is closed on this early return too.
                if (val < 0)
                {
                    MessageBox.Show("Ilegal interval value", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                    key.Close();
                    return;
                }
                key.SetValue("PinchFingerInterval", val);

                key.Close();

                MessageBox.Show("Pinch Finger Interval was succeffully updated.\nDevice must be rebooted for changes to take effect", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1);
            }
            else
                MessageBox.Show("Error setting value", "SimplePiano", MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);

        }

        /// <summary>
        /// Shared by the four text boxes: the soft input panel shows while any of them has focus
        /// and hides when focus leaves.
        /// </summary>
        private void textBoxGotFocus(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = true;
        }

        private void textBoxLostFocus(object sender, EventArgs e)
        {
            this.inputPanel1.Enabled = false;
        }

        /// <summary>
        /// Opens the link string from the resources through the shell, with no arguments.
        /// </summary>
        private void lblUpdates_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Properties.Resources.UpdateLink, "");
        }

        private void lblSkin_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process.Start(Properties.Resources.SkinLink, "");        
        }

        /// <summary>
        /// Keeps both vibration text boxes enabled in step with the check box.
        /// </summary>
        private void cbVibrate_CheckStateChanged(object sender, EventArgs e)
        {
            tbVibrationLength.Enabled = cbVibrate.Checked;
            tbVibrationIndex.Enabled = cbVibrate.Checked;
        }

        /// <summary>
        /// Does nothing while no recorder has been set. Cancelling the dialog writes nothing.
        /// </summary>
        private void btnSavePlayback_Click(object sender, EventArgs e)
        {
            if (mRecorder != null)
            {
                SaveFileDialog fileDialog = new SaveFileDialog();
                fileDialog.Filter = "SimplePianoRecording File (*.spr)|*.spr";
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // FileMode.Create truncates an existing file. The file is closed also when
                    // Save throws.
                    StreamWriter sw = new StreamWriter(new FileStream(fileDialog.FileName, FileMode.Create));
                    try
                    {
                        mRecorder.Save(sw);
                    }
                    finally
                    {
                        sw.Close();
                    }
                }
            }
        }

        private void btnLoadPlayback_Click(object sender, EventArgs e)
        {
            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Filter = "SimplePianoRecording File (*.spr)|*.spr";
            if (fileDialog.ShowDialog() == DialogResult.OK)
            {
                // Creates a recorder on demand, so a recording can be loaded even when the caller
                // supplied none.
                if (mRecorder == null)
                    mRecorder = new CRecorder(5);
                // The streams are closed also if Load throws.
                StreamReader sr = new StreamReader(new FileStream(fileDialog.FileName, FileMode.Open, FileAccess.Read));
                try
                {
                    mRecorder.Load(sr);
                }
                finally
                {
                    sr.Close();
                }
            }
        }

        private void mnuOk_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form, and the properties stay readable until
            // it is disposed.
            this.DialogResult = DialogResult.OK;
        }

        private void mnuCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        private void tbPolyphony_TextChanged(object sender, EventArgs e)
        {
            // Acts only while the box has focus, so text copied in from the trackbar handler does
            // not loop back. Values are clamped: with a range of 1 to 10, typing "15" rewrites the
            // text to "10", and "0" rewrites it to "1". Rewriting the text re-enters this handler
            // with the clamped value, which is then in range. Empty or non-numeric text throws
            // inside the try and leaves the trackbar unchanged.
            if (tbPolyphony.Focused)
            {
                try
                {
                    int val = Convert.ToInt32(tbPolyphony.Text);
                    if (val < tkbPolyphony.Minimum || val > tkbPolyphony.Maximum)
                    {
                        if (val < tkbPolyphony.Minimum)
                        {
                            val = tkbPolyphony.Minimum;
                            tbPolyphony.Text = val.ToString();
                        }
                        else
                        {
                            val = tkbPolyphony.Maximum;
                            tbPolyphony.Text = val.ToString();

                        }
                    }
                    tkbPolyphony.Value = val;
                }
                catch { }
            }
        }

        private void tkbPolyphony_ValueChanged(object sender, EventArgs e)
        {
            // Mirrors the trackbar into the text box. While the trackbar has focus, the
            // TextChanged handler ignores this update.
            tbPolyphony.Text = tkbPolyphony.Value.ToString();
        }
    }
}
