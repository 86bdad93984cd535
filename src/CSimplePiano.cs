/*
 * Runs a touch piano as a full-screen form, mapping stylus and two-point zoom input to on-screen
 * keys, notes, vibration and recording. The constructor builds the UI, fixes the chord scale and
 * subclasses the window, then a background thread creates the recorder and per-finger arrays,
 * reads registry settings, loads the instrument, any saved recording and the skin, and finally
 * hides the splash panel. KeyAt turns a screen point into a key index (1–14) or a negative command
 * value. Mouse and zoom handlers feed these results to PressKey and ReleaseKey, which keep the
 * per-finger arrays, the instrument, the recorder and the repaint regions in step. Closing writes
 * the recording and settings back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;

namespace SimplePiano
{
    public class CSimplePiano : System.Windows.Forms.Form
    {
        #region windows messages

        /// <summary>
        /// Registering the same message name returns the same message number in every process, so
        /// these values match what the sender of the zoom messages uses.
        /// </summary>
        [DllImport("coredll.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RegisterWindowMessage(string lpString);

        /// <summary>
        /// These three ids are compared against each message in WndProc; they are fields because
        /// they are only known at run time.
        /// </summary>
        private uint WM_HTC_Zoom_Begin = RegisterWindowMessage("HTC_Zoom_Begin");
        private uint WM_HTC_Zoom_End = RegisterWindowMessage("HTC_Zoom_End");
        private uint WM_HTC_Zooming = RegisterWindowMessage("HTC_Zooming");
        /// <summary>
        /// GetWindowLong/SetWindowLong index that reads or replaces the window procedure.
        /// </summary>
        const int GWL_WNDPROC = -4;
        /// <summary>
        /// Touch points from the latest zoom begin or zooming message; the zoom-end message reuses
        /// them because its parameters are not decoded, and it then resets this to null.
        /// </summary>
        private Point[] LastPositions;

        #region Windows Functions

        #region CRT PInvokes

        [DllImport("coredll.dll")]
        static extern IntPtr GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("coredll.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, IntPtr newWndProc);



        [DllImport("coredll.dll")]
        static extern IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd,
           uint Msg, IntPtr wParam, IntPtr lParam);
        #endregion CRT PInvokes

        #region CRT delegates & static variables

        /// <summary>
        /// Signature of a native window procedure, so a managed method can be handed to
        /// SetWindowLong as a function pointer.
        /// </summary>
        private delegate IntPtr WndProcDelegate(IntPtr hWnd, uint msg,
           IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// Window procedure that was in place before subclassing; every message is passed on to it.
        /// </summary>
        static IntPtr oldWndProc = IntPtr.Zero;              // CRT old wndproc
        /// <summary>
        /// Kept in a static field so the delegate stays referenced; the native function pointer
        /// made from it is only valid while the delegate is not collected.
        /// </summary>
        static WndProcDelegate newWndProc;                   // CRT new wndproc
        #endregion CRT delegates & static variables



        #endregion

        /// <summary>
        /// Each parameter packs one touch point, X in the low 16 bits and Y in the high 16 bits.
        /// For example lParam 0x00C80064 gives the first point (100, 200).
        /// </summary>
        private Point[] PointsFromParams(IntPtr lParam, IntPtr wParam)
        {
            return new Point[2] 
                    { 
                        new Point( (int)LoWord(lParam.ToInt64()),
                                    (int)HiWord(lParam.ToInt64())),
                        new Point((int)LoWord(wParam.ToInt64()),
                                    (int)HiWord(wParam.ToInt64()))
                    };
        }

        /// <summary>
        /// Masks the upper 16 bits of the low 32 and shifts them down: 0x00C80064 gives 0xC8 = 200.
        /// </summary>
        long HiWord(long nDWord)
        {
            return (0xffff0000L & nDWord) >> 0x10;
        }

        /// <summary>
        /// Keeps only the low 16 bits: 0x00C80064 gives 0x64 = 100.
        /// </summary>
        long LoWord(long nDWord)
        {
            return 0xffffL & nDWord;
        }

        /// <summary>
        /// Must run after the handle exists (InitializeComponent has run); it reads the current
        /// window procedure first so WndProc can chain to it, then installs the managed one.
        /// </summary>
        private void registerWndProc()
        {
            // turn the wndproc delegate into a CRT function pointer

            newWndProc = new WndProcDelegate(WndProc);


            // save old wndproc so we can chain (necessary for the CRT)

            oldWndProc = GetWindowLong(this.Handle, GWL_WNDPROC);


            // set new wndproc

            SetWindowLong(this.Handle, GWL_WNDPROC,
                     Marshal.GetFunctionPointerForDelegate(newWndProc));
        }

        /// <summary>
        /// Dispatches the three zoom messages straight to the Zoom_ handlers, then passes every
        /// message, zoom or not, on to the previous window procedure so normal form behaviour
        /// continues.
        /// </summary>
        public virtual IntPtr WndProc(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam)
        {

            // Zooming and begin both refresh LastPositions from the message before building the
            // event arguments.
            if (msg == WM_HTC_Zooming)
            {
                LastPositions = PointsFromParams(lParam, wParam);
                ZoomEventArgs e = new ZoomEventArgs(LastPositions);
                Zoom_Changed(this, e);
            }
            else if (msg == WM_HTC_Zoom_Begin)
            {
                LastPositions = PointsFromParams(lParam, wParam);
                ZoomEventArgs e = new ZoomEventArgs(LastPositions);
                Zoom_Start(this, e);
            }
            else if (msg == WM_HTC_Zoom_End)
            {
                // Uses the points saved by the last begin or zooming message, then clears them.
                ZoomEventArgs e = new ZoomEventArgs(LastPositions);
                Zoom_Ended(this, e);
                LastPositions = null;
            }

            // Chaining is what keeps painting and mouse events working; skipping it would stop the
            // form from handling any other message.
            return CallWindowProc(oldWndProc, this.Handle, msg, wParam, lParam);
        }

        #endregion

        #region global app variables

        private string mAppPath;
        private string mAppName;
        private string mSoundName;
        private string mSkinName;

        /// <summary>
        /// Current chord command; ChordOff means a touch presses a single key.
        /// </summary>
        private enmCommands mChordMode = enmCommands.ChordOff;
        /// <summary>
        /// Number of simultaneous voices requested from the instrument; overwritten by the registry
        /// and the settings dialog.
        /// </summary>
        private int mPolyphonyCount = 5;
        /// <summary>
        /// Sizes the per-finger arrays and the recorder; finger index 0 is the mouse, 0–2 are chord
        /// voices, 0 and 1 are zoom points.
        /// </summary>
        private int mNumberOfFingers = 5;

        /// <summary>
        /// Vibration lasts this many milliseconds; -1, or an LED index of -1, turns it off.
        /// </summary>
        private int mVibrateLength = -1; //off
        private int mVibrationLed = -1; //off

        /// <summary>
        /// Key indices in the order the chord offsets in Mouse_Down step through; filled by
        /// InitScale.
        /// </summary>
        List<int> mScale;
        /// <summary>
        /// Per finger, the key index currently held down, or -1 when that finger holds none.
        /// </summary>
        private int[] mLastKeyPressed;
        /// <summary>
        /// Per finger, the value PlayNote returned, passed back to StopNote on release.
        /// </summary>
        private int[] mWhosPlaying;
        /// <summary>
        /// Set while ShortVibrate runs so overlapping presses do not start another pulse.
        /// </summary>
        private bool mVibrating = false;
        private bool mRecording = false;
        private bool mReplaying = false;


        /// <summary>
        /// Bounding box tested before the individual keys in KeyAt and in DrawInterface.
        /// </summary>
        private Rectangle mKeyboardRect;
        private Rectangle mBackgroundRect;
        /// <summary>
        /// The three octave selector buttons; index 0 is octave 1.
        /// </summary>
        private CGUIKey[] mOctaveKeys;
        /// <summary>
        /// Piano keys by index: 1–8 normal keys, 9–14 sharp keys; index 0 stays empty.
        /// </summary>
        private CGUIKey[] mKeys;
        /// <summary>
        /// Optional toolbar buttons keyed by their command name, so code can look them up with
        /// enmCommands.X.ToString().
        /// </summary>
        private Dictionary<string, CGUIKey> mGuiKeys = new Dictionary<string, CGUIKey>();
        private Bitmap mBackgroundBMP;

        private CInstrument mPiano;
        private CRecorder mRecorder;
        #endregion

        #region Windows Form Designer generated code
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;

        /// <summary>
        /// Disposes the designer's component container when called from Dispose(), then lets the
        /// base form release its handle.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// The order matters: the designer controls and the window handle must exist before the
        /// window procedure is replaced, and the scale must be ready before any chord touch.
        /// </summary>
        public CSimplePiano(string ClassName)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            InitScale();
            
            registerWndProc();

            // The rest of the loading runs on a separate thread; until it finishes, mKeys is null
            // and KeyAt reports no hit.
            Thread TheThread = new Thread(new ThreadStart(initializeThread));
            TheThread.Start();
        }

        /// <summary>
        /// Overload with a state argument, usable as a thread-pool callback; it just forwards.
        /// </summary>
        private void initializeThread(object stateInfo)
        {
            initializeThread();
        }

        /// <summary>
        /// Runs off the UI thread, so any control access here goes through Invoke.
        /// </summary>
        private void initializeThread()
        {
            // The per-finger arrays are created here, before the keys exist, so they are allocated
            // by the time KeyAt can report a hit.
            mRecorder = new CRecorder(mNumberOfFingers);
            mLastKeyPressed = new int[mNumberOfFingers];
            // -1 marks every finger as holding no key.
            for (int i = 0; i < mLastKeyPressed.Length; i++) { mLastKeyPressed[i] = -1; }
            mWhosPlaying = new int[mNumberOfFingers];

            //app info
            mAppName = Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName;
            // Directory of the running module; sounds, skins and the recording file are looked up
            // under it.
            mAppPath = Path.GetDirectoryName(mAppName);

            //load registry info
            LoadRegistryParams();
            //init
            mPiano = new CInstrument(mAppPath + @"\Sounds\" + mSoundName, mPolyphonyCount);

            // The recording lives next to the executable as Recording.spr.
            FileInfo RecordFile = new FileInfo(mAppPath + @"\Recording.spr");
            //   load music
            if (RecordFile.Exists)
            {
                // Loads the recording saved by CSimplePiano_Closing, if that file exists. It is
                // loaded before the skin, since the exit on a failed skin saves it again.
                StreamReader RecordStream = new StreamReader(File.OpenRead(mAppPath + @"\Recording.spr"));
                mRecorder.Load(RecordStream);
                RecordStream.Close();
            }

            // A skin that fails to load ends the application after InitializeGUI has shown its
            // error.
            if (!InitializeGUI(mSkinName))
            {
                Application.Exit();
                return;
            }

            // The splash panel covers the form until loading finishes; hiding it and invalidating
            // must happen on the UI thread.
            this.Invoke((System.Action)(() =>
            {
                panel1.Visible = false;
                Invalidate();
            }));
        }
        #endregion

        //Registry params loading and saving
        private void LoadRegistryParams()
        {
            //default Values
            mSoundName = "Piano";
            // These defaults hold only when the registry key is missing; when it exists, absent
            // values fall back to different defaults, such as a 10 ms vibration and the WVGA.skn
            // skin.
            mSkinName = "Default";
            mPolyphonyCount = 5;
            //load from registry if available
            RegistryKey RKey = Registry.CurrentUser.OpenSubKey(@"Software\SimplePiano");
            if(RKey != null)
            {
                // The casts assume each stored value has the type Closing writes: integers for the
                // numbers and strings for the names.
                mVibrateLength = (int)RKey.GetValue("VibrateLength", 10);                
                mVibrationLed = (int)RKey.GetValue("VibrationLedIndex", -1);
                mSoundName = (String)RKey.GetValue("Sound", "Piano");
                mSkinName = (String)RKey.GetValue("Skin", "WVGA.skn");
                mPolyphonyCount = (int)RKey.GetValue("Polyphony", 5);
                RKey.Close();
            }
        }

        //Initialization of the GUI
        private bool InitializeGUI(string SkinName)
        {
            // Any failure while loading the skin, including a missing image or rectangle, ends in
            // the message box below and a false result.
            try
            {
                string BasePath = Path.Combine(mAppPath, "Skins") + Path.DirectorySeparatorChar;
                // An unknown skin folder falls back to Default rather than failing.
                if (!Directory.Exists(BasePath + SkinName))
                {
                    SkinName = "Default";
                }

                Rectangle DisplayRect = new Rectangle();
                // InitializeGUI runs on the loader thread at startup, so the form bounds are read
                // through Invoke.
                this.Invoke((System.Action)(() => DisplayRect = this.Bounds));

                BasePath = BasePath + SkinName + Path.DirectorySeparatorChar;
                CSkinData SkinData = new CSkinData(BasePath, DisplayRect.Size);

                // A skin is only accepted when its Display rectangle equals the form bounds
                // exactly, since all key rectangles are absolute screen coordinates.
                if (SkinData.GetRectangle("Display") != DisplayRect)
                {
                    throw new Exception("Skin does not fit the current display resolution.");
                }

                // Cleared first so reloading another skin from the settings dialog does not hit
                // duplicate keys in Add.
                mGuiKeys.Clear();
                KeyFactory(SkinData, BasePath, "ChordMajorImage", "ChordMajor", enmCommands.ChordMajor);
                KeyFactory(SkinData, BasePath, "ChordMinorImage", "ChordMinor", enmCommands.ChordMinor);
                KeyFactory(SkinData, BasePath, "ChodeMinor7Image", "ChordMinor7", enmCommands.ChordMinor7);

                KeyFactory(SkinData, BasePath, "QuitImage", "Quit", enmCommands.Quit);
                KeyFactory(SkinData, BasePath, "SettingsImage", "Settings", enmCommands.Settings);
                KeyFactory(SkinData, BasePath, "RecordImage", "Record", enmCommands.Record);
                KeyFactory(SkinData, BasePath, "ReplayImage", "Replay", enmCommands.Replay);

                           
                // The first toolbar entry is drawn as the background image at the Toolbar
                // rectangle.
                string[] ImageFiles = SkinData.GetStrings("ToolbarImage");
                mBackgroundBMP = new Bitmap(BasePath + ImageFiles[0]);

                mBackgroundRect = SkinData.GetRectangle("Toolbar");


                // Skin entries are named Octave1..Octave3, with the up image first and the down
                // image second.
                mOctaveKeys = new CGUIKey[3];
                for (int i = 1; i <= mOctaveKeys.Length; i++)
                {
                    mOctaveKeys[i - 1] = new CGUIKey();
                    mOctaveKeys[i - 1].Bounds = SkinData.GetRectangle("Octave" + i);
                    ImageFiles = SkinData.GetStrings("Octave" + i + "Image");
                    mOctaveKeys[i - 1].ImageUp = new Bitmap(BasePath + ImageFiles[0]);
                    mOctaveKeys[i - 1].ImageDown = new Bitmap(BasePath + ImageFiles[1]);
                    mOctaveKeys[i - 1].UseTransparency = true;
                }
                // The middle octave button starts pressed.
                mOctaveKeys[1].Pressed = true;


                // Index 0 is left empty so key indices start at 1; normal keys fill 1–8 and sharps
                // 9–14.
                mKeys = new CGUIKey[15];
                for (int i = 1; i <= 8; i++)
                {
                    mKeys[i] = new CGUIKey();
                    mKeys[i].Bounds = SkinData.GetRectangle("NormalKey" + i.ToString());
                    ImageFiles = SkinData.GetStrings("NormalKey" + i.ToString() + "Image");
                    mKeys[i].ImageUp = new Bitmap(BasePath + ImageFiles[0]);
                    mKeys[i].ImageDown = new Bitmap(BasePath + ImageFiles[1]);
                }

                // SharpKey1..SharpKey6 go to indices 9–14.
                for (int i = 1; i <= 6; i++)
                {
                    mKeys[i + 8] = new CGUIKey();
                    mKeys[i + 8].Bounds = SkinData.GetRectangle("SharpKey" + i.ToString());
                    ImageFiles = SkinData.GetStrings("SharpKey" + i.ToString() + "Image");
                    mKeys[i + 8].ImageUp = new Bitmap(BasePath + ImageFiles[0]);
                    mKeys[i + 8].ImageDown = new Bitmap(BasePath + ImageFiles[1]);
                }

                // Spans from the top-left of key 1, as wide as key 1 and down to the bottom of key
                // 8; with key 1 at (0,0,100,50) and key 8 ending at y=400 this gives
                // (0,0,100,400).
                mKeyboardRect = new Rectangle(mKeys[1].Bounds.Left, 
                                                mKeys[1].Bounds.Top, 
                                                mKeys[1].Bounds.Right - mKeys[1].Bounds.Left, 
                                                mKeys[8].Bounds.Bottom - mKeys[1].Bounds.Top);
            }
            catch (Exception e)
            {
                // The skin error is shown here, so callers only react to the false result.
                MessageBox.Show(e.Message, "Error loading skin", MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                return false;
            }

            return true;
        }

        //Creates a button in the GUI
        private CGUIKey KeyFactory(CSkinData SkinData, string BasePath, string ImageKey, string BoundsKey, enmCommands Command)
        {
            // A missing entry means the skin has no such button: null is returned and nothing is
            // added.
            string[] ImageFiles = SkinData.TryGetStrings(ImageKey);
            if (ImageFiles != null)
            {
                CGUIKey TheKey = new CGUIKey();
                TheKey.Bounds = SkinData.GetRectangle(BoundsKey);
                // As for other keys, file 0 is the up image and file 1 the down image.
                TheKey.ImageDown = new Bitmap(BasePath + ImageFiles[1]);
                TheKey.ImageUp = new Bitmap(BasePath + ImageFiles[0]);
                TheKey.UseTransparency = true;
                TheKey.Command = (int)Command;
                // The command's name is the dictionary key, which is how Mouse_Down, the chord
                // toggle and recording find the button again.
                mGuiKeys.Add(Command.ToString(), TheKey);

                return TheKey;
                
            }

            return null;
        }

        #region Events
        //Closing event
        private void CSimplePiano_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The file is recreated on each close, so it always holds only the current recorder
            // contents.
            StreamWriter RecordStream = new StreamWriter(File.Open(mAppPath + @"\Recording.spr", FileMode.Create));
            mRecorder.Save(RecordStream);
            RecordStream.Close();


            // CreateSubKey opens the key or makes it, so settings are written even on a first run.
            RegistryKey RKey = Registry.CurrentUser.CreateSubKey(@"Software\SimplePiano");
            RKey.SetValue("VibrateLength", mVibrateLength);
            RKey.SetValue("VibrationLedIndex", mVibrationLed);
            RKey.SetValue("Sound", mSoundName);
            RKey.SetValue("Skin", mSkinName);
            RKey.SetValue("Polyphony", mPolyphonyCount);
            RKey.Close();

            // Stops any recording or playback after the recording has been written.
            mRecorder.Stop();
        }

        //code for zooming
        private void Zoom_Start(object sender, ZoomEventArgs e)
        {
            // Each zoom point is treated as a separate finger, point i driving finger slot i.
            for (int i = 0; i < e.Points.Length; i++)
            {
                int KeyIdx = KeyAt(e.Points[i].X, e.Points[i].Y);
                if (KeyIdx > -1)
                {
                    PressKey(KeyIdx, i);
                }
            }
        }

        private void Zoom_Changed(object sender, ZoomEventArgs e)
        {
            for (int i = 0; i < e.Points.Length; i++)
            {
                int KeyIdx = KeyAt(e.Points[i].X, e.Points[i].Y);
                if (KeyIdx > -1)
                {
                    // A finger only follows onto another key while it already holds one; a point
                    // that moved off the keys and back does not press again until the next zoom
                    // start.
                    if (mLastKeyPressed[i] != KeyIdx && mLastKeyPressed[i] != -1)
                    {
                        ReleaseKey(i);
                        PressKey(KeyIdx, i);
                    }
                }
                else
                {
                    // A point that left the keys releases its finger.
                    if (mLastKeyPressed[i] != -1)
                    {
                        ReleaseKey(i);
                    }
                }
            }
        }

        private void Zoom_Ended(object sender, ZoomEventArgs e)
        {
            // Only fingers whose saved point lies on a key are released here.
            for (int i = 0; i < e.Points.Length; i++)
            {
                int KeyIdx = KeyAt(e.Points[i].X, e.Points[i].Y);
                if (KeyIdx > -1)
                {
                    ReleaseKey(i);
                }
            }
        }

        //Mouse Events
        private void Mouse_Down(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // On the keyboard a press plays notes; over Quit or Settings it only shows the button
            // pressed, and the action runs on Mouse_Up.
            int KeyIdx = KeyAt(e.X, e.Y);
            if (KeyIdx > -1)
            {
                if (mChordMode == enmCommands.ChordOff)
                {
                    PressKey(KeyIdx, 0);
                }
                else if (mChordMode == enmCommands.ChordMajor)
                {
                    // The chord is three notes found by position in mScale. Tracing key 1 in major
                    // mode: position 1 gives key 1, (1+1)%12+3 = 5 gives mScale[5] = 3, and
                    // (1+4)%12+3 = 8 gives mScale[8] = 5.
                    int ScaleIndex = mScale.IndexOf(KeyIdx);
                    PressKey(mScale[ScaleIndex], 0);
                    PressKey(mScale[(ScaleIndex + 1) % 12 + 3], 1);
                    PressKey(mScale[(ScaleIndex + 4) % 12 + 3], 2);
                }
                else if (mChordMode == enmCommands.ChordMinor || mChordMode == enmCommands.ChordMinor7)
                {
                    int ScaleIndex = mScale.IndexOf(KeyIdx);
                    PressKey(mScale[ScaleIndex], 0);
                    // Minor and minor-7 share these offsets; from key 1, position 1%12+3 = 4 gives
                    // mScale[4] = 10 and position 8 gives key 5.
                    PressKey(mScale[(ScaleIndex) % 12 + 3], 1);
                    PressKey(mScale[(ScaleIndex + 4) % 12 + 3], 2);
                }
            }
            else if (KeyIdx == (int)enmCommands.Quit)
            {
                // Quit and Settings buttons are looked up by command name, so they must exist in
                // the skin for these lines.
                mGuiKeys[enmCommands.Quit.ToString()].Pressed = true;
                this.Invalidate(mGuiKeys[enmCommands.Quit.ToString()].Bounds);
            }
            else if (KeyIdx == (int)enmCommands.Settings)
            {
                mGuiKeys[enmCommands.Settings.ToString()].Pressed = true;
                this.Invalidate(mGuiKeys[enmCommands.Settings.ToString()].Bounds);
            }
        }

        private void Mouse_Up(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int KeyIdx = KeyAt(e.X, e.Y);

            if (KeyIdx > -1)
            {
                if (mChordMode == enmCommands.ChordOff)
                {
                    ReleaseKey(0);
                }
                else
                {
                    ReleaseKey(0);
                    ReleaseKey(1);
                    ReleaseKey(2);
                }
            }
            else
            {
                // Negative values from KeyAt are command codes; -1 (no hit) matches no case and is
                // ignored.
                switch ((enmCommands)KeyIdx)
                {
                    case enmCommands.Octave1:
                    case enmCommands.Octave2:
                    case enmCommands.Octave3:
                        // Maps Octave1, Octave2 and Octave3 (-200, -201 and -202) to octaves 1, 2
                        // and 3.
                        SetOctave((int)enmCommands.Octave1 - KeyIdx + 1);
                        break;
                    case enmCommands.Settings:
                        {
                            ShowSettingDialog();            
                            break;
                        }
                    case enmCommands.Record:
                        StartRecording();
                        break;
                    case enmCommands.Replay:
                        StartPlayback();
                        break;
                    case enmCommands.Quit:
                        Close();
                        break;
                    case enmCommands.ChordMajor:
                    case enmCommands.ChordMinor:
                    case enmCommands.ChordMinor7:
                        {
                            // Clicking the active chord button switches chords off; clicking
                            // another one switches to it, releasing the old button first.
                            enmCommands PreviousChord = mChordMode;
                            if (mChordMode != enmCommands.ChordOff)
                            {
                                mGuiKeys[mChordMode.ToString()].Pressed = false;
                                this.Invalidate(mGuiKeys[mChordMode.ToString()].Bounds);
                                mChordMode = enmCommands.ChordOff;
                            }
                            if (PreviousChord != (enmCommands)KeyIdx)
                            {
                                mChordMode = (enmCommands)KeyIdx;
                                mGuiKeys[mChordMode.ToString()].Pressed = true;
                                this.Invalidate(mGuiKeys[mChordMode.ToString()].Bounds);
                            }
                        }
                        break;
                }
            }
        }

        private void Mouse_Move(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            int KeyIdx = KeyAt(e.X, e.Y);

            // Tracks finger 0 only, since mouse input is a single point; leaving the keyboard
            // releases the whole chord.
            if (KeyIdx > -1)
            {
                if(mLastKeyPressed[0] != KeyIdx && mLastKeyPressed[0] != -1)
                {
                    ReleaseKey(0);
                    PressKey(KeyIdx, 0);
                }
            }
            else
            {
                if(mLastKeyPressed[0] != -1)
                {
                    ReleaseKey(0);
                    if (mChordMode != enmCommands.ChordOff)
                    {
                        ReleaseKey(1);
                        ReleaseKey(2);
                    }
                }
            }
        }
        #endregion

        //sets the octave for the piano
        private void SetOctave(int Octave)
        {
            // Example: from octave 2 to 3, button index 2 is set pressed, index 1 cleared, and
            // both areas are repainted.
            int CurrentOctave = mPiano.CurrentOctave;
            if (CurrentOctave != Octave)
            {
                // The octave is 1-based while the button array is 0-based, hence the -1.
                mOctaveKeys[Octave-1].Pressed = true;
                mOctaveKeys[CurrentOctave-1].Pressed = false;

                mPiano.CurrentOctave = Octave;

                this.Invalidate(mOctaveKeys[CurrentOctave - 1].Bounds);
                this.Invalidate(mOctaveKeys[Octave-1].Bounds);
            }
        }

        //Settings dialog
        private void ShowSettingDialog()
        {
            // Remembered so a change of record mode in the dialog can be applied through the
            // StartRecording toggle.
            bool PreviousRecord = mRecording;
            mGuiKeys[enmCommands.Settings.ToString()].Pressed = false;
            this.Invalidate(mGuiKeys[enmCommands.Settings.ToString()].Bounds);
            SettingsForm Settings = new SettingsForm();
            //load settings
            Settings.VibrationLength = mVibrateLength;
            Settings.Sound = mSoundName;
            Settings.RecordMode = mRecording;
            Settings.Recorder = mRecorder;
            Settings.Skin = mSkinName;
            Settings.VibrationIndex = mVibrationLed;
            Settings.PolyphonyCount = mPolyphonyCount;
            
            //change parameters
            if (Settings.ShowDialog() == DialogResult.OK)
            {
                mVibrationLed = Settings.VibrationIndex;
                mSoundName = Settings.Sound;
                mPiano.CurrentSound = mAppPath + @"\Sounds\" + mSoundName;

                mPolyphonyCount = Settings.PolyphonyCount;
                mPiano.Polyphony = mPolyphonyCount;

                mVibrateLength = Settings.VibrationLength;

                // StartRecording flips the state, so it is called once only when the dialog's
                // choice differs from before.
                if (Settings.RecordMode != PreviousRecord)
                {
                    StartRecording();          
                }

                // The skin name is only stored once the new skin loads; on failure the old skin is
                // loaded again so the form still has keys to draw.
                if (mSkinName != Settings.Skin)
                {
                    if (InitializeGUI(Settings.Skin))
                    {
                        mSkinName = Settings.Skin;
                    }
                    else
                    {
                        InitializeGUI(mSkinName);
                    }
                }
            }
        }

        //return the key that is pressed or -1 for none
        private int KeyAt(int X, int Y)
        {
            // Nothing is hit while the loader thread has not yet filled the keys.
            if (mKeys == null)
            {
                return -1;
            }
            // Key hits are only tested inside the keyboard box; everything else is tested against
            // the octave and toolbar buttons.
            if (mKeyboardRect.Contains(X, Y))
            {
                // Searched from 14 down to 1, so sharp keys win where they overlap normal keys;
                // index 0 is never checked.
                for (int i = mKeys.Length - 1; i > 0; i--)
                {
                    if (mKeys[i].Contains(X, Y))
                    {
                        return i;
                    }
                }
            }
            else
            {
                // Octave button i is reported as Octave1 - i, such as -201 for the second button,
                // which Mouse_Up maps back to an octave.
                for (int i = 0; i < mOctaveKeys.Length; i++)
                {
                    if (mOctaveKeys[i].Contains(X, Y))
                    {
                        return (int)enmCommands.Octave1 - i;
                    }
                }
                // Toolbar buttons report their stored command value.
                foreach (KeyValuePair<string, CGUIKey> KeyPair in mGuiKeys)
                {
                    if (KeyPair.Value.Contains(X, Y))
                    {
                        return KeyPair.Value.Command;
                    }
                }

            }
            return -1;
        }


        #region Drawing Functions
        //Draws the GUI
        private void DrawInterface(Graphics gfx)
        {
            // Full repaint covering the whole form.
            DrawInterface(gfx, new Rectangle(0, 0, this.Width, this.Height));
        }

        private void DrawInterface(Graphics gfx, Rectangle DrawRegion)
        {
            // Background and octave buttons are redrawn together whenever the region touches the
            // toolbar area.
            if (DrawRegion.IntersectsWith(mBackgroundRect))
            {
                gfx.DrawImage(mBackgroundBMP, mBackgroundRect.Left, mBackgroundRect.Top);
                mOctaveKeys[0].DrawTo(gfx);
                mOctaveKeys[1].DrawTo(gfx);
                mOctaveKeys[2].DrawTo(gfx);
            }

            foreach (KeyValuePair<string, CGUIKey> KeyPair in mGuiKeys)
            {
                if (KeyPair.Value.IntersectsWith(DrawRegion))
                {
                    KeyPair.Value.DrawTo(gfx);
                }
            }

            if (DrawRegion.IntersectsWith(mKeyboardRect))
            {
                // Normal keys are drawn before sharps so the sharps end up on top, matching the
                // hit order in KeyAt.
                for (int i = 1; i < 9; i++)
                {
                    if (DrawRegion.IntersectsWith(mKeys[i].Bounds))
                    {
                        mKeys[i].DrawTo(gfx);
                    }
                }
                for (int i = 9; i < 15; i++)
                {
                    if (DrawRegion.IntersectsWith(mKeys[i].Bounds))
                    {
                        mKeys[i].DrawTo(gfx);
                    }
                }
            }
        }
        #endregion


        #region Key Handling

        private void PressKey(int KeyIdx, int FingerIdx)
        {
            // Live presses use the instrument's current octave; playback passes the recorded one.
            PressKey(KeyIdx, FingerIdx, mPiano.CurrentOctave);
        }

        private void PressKey(int KeyIdx, int FingerIdx, int Octave)
        {
            mKeys[KeyIdx].Pressed = true;
            this.Invalidate(mKeys[KeyIdx].Bounds);
            // The value from PlayNote is stored per finger so ReleaseKey can stop exactly this
            // note.
            mWhosPlaying[FingerIdx] = mPiano.PlayNote(KeyIdx, Octave);
            mLastKeyPressed[FingerIdx] = KeyIdx;
            // Each press starts a new thread for the vibration so the sleep inside it does not
            // block input.
            Thread VibThread = new Thread(new ThreadStart(ShortVibrate));
            VibThread.Start();

            if (mRecording)
            {
                // The recorder gets the finger index so the matching StopNote can close the same
                // note.
                mRecorder.StartNote(KeyIdx, mPiano.CurrentOctave, FingerIdx);
            }
        }

        private void ReleaseKey(int FingerIdx)
        {
            // Releasing a finger that holds nothing does nothing, so handlers may release freely.
            int LastKeyPressed = mLastKeyPressed[FingerIdx];
            if (LastKeyPressed > -1)
            {
                mKeys[LastKeyPressed].Pressed = false;
                this.Invalidate(mKeys[LastKeyPressed].Bounds);
                mLastKeyPressed[FingerIdx] = -1;
                mPiano.StopNote(mWhosPlaying[FingerIdx]);
                if (mRecording)
                {
                    mRecorder.StopNote(FingerIdx);
                }
            }
        }

        private void ShortVibrate(object stateInfo)
        {
            ShortVibrate();
        }

        private void ShortVibrate()
        {
            // Skipped when either setting is -1 or a pulse is already running.
            if (mVibrateLength > -1 && mVibrationLed > -1 && !mVibrating)
            {
                mVibrating = true;
                CLedControl LedControl = new CLedControl();
                LedControl.LedNum = mVibrationLed;
                // 1 turns the chosen LED device on and 0 turns it off; the pulse lasts
                // mVibrateLength milliseconds between the two calls.
                LedControl.OffOnBlink = 1;

                LedControl.SetLedState();

                System.Threading.Thread.Sleep(mVibrateLength);
                LedControl.OffOnBlink = 0;
                LedControl.SetLedState();
                // The 50 ms wait keeps the flag set briefly after switching off, spacing pulses
                // apart.
                System.Threading.Thread.Sleep(50);
                mVibrating = false;
            }
        }

        #endregion

        #region recording

        private void StartRecording()
        {
            if (!mRecording)
            {
                // Starting a recording clears the recorder, so the previous take is lost; stopping
                // keeps what was recorded.
                mGuiKeys["Record"].Pressed = true;
                this.Invalidate(mGuiKeys["Record"].Bounds);
                mRecording = true;
                mRecorder.Clear();
            }
            else
            {
                mRecording = false;
                mGuiKeys["Record"].Pressed = false;
                this.Invalidate(mGuiKeys["Record"].Bounds);
            }
        }

        private void StartPlayback()
        {
            if (mRecorder != null)
            {
                // Replay is a toggle: the first click starts playback and the second stops it.
                if (!mReplaying)
                {
                    mRecording = false;
                    mGuiKeys["Record"].Pressed = false;
                    mReplaying = true;
                    mGuiKeys["Replay"].Pressed = true;
                    this.Invalidate(mGuiKeys["Replay"].Bounds);
                    this.Invalidate(mGuiKeys["Record"].Bounds);
                    // Handlers are attached only for the time of playback, so recorded notes drive
                    // PressKey and ReleaseKey through the same path as live input.
                    mRecorder.NoteEnd += new NoteEndEventHandler(mRecorder_NoteEnd);
                    mRecorder.NoteStart += new NoteStartEventHandler(mRecorder_NoteStart);
                    mRecorder.PlaybackEnded += new PlaybackEndedEventHandler(mRecorder_PlaybackEnded);
                    mRecorder.Play();
                }
                else
                {
                    mReplaying = false;
                    mGuiKeys["Replay"].Pressed = false;
                    this.Invalidate(mGuiKeys["Replay"].Bounds);
                    // Removing a new delegate instance works because delegates compare by target
                    // and method.
                    mRecorder.NoteEnd -= new NoteEndEventHandler(mRecorder_NoteEnd);
                    mRecorder.NoteStart -= new NoteStartEventHandler(mRecorder_NoteStart);
                    mRecorder.PlaybackEnded -= new PlaybackEndedEventHandler(mRecorder_PlaybackEnded);
                    mRecorder.Stop();
                    // Gives a vibration pulse to signal that playback was stopped.
                    ShortVibrate();
                }
            }

        }


        private void mRecorder_PlaybackEnded(object sender, EventArgs e)
        {
            mGuiKeys["Replay"].Pressed = false;
            mReplaying = false;
            // Invoke runs the repaint on the form's thread, whichever thread raised the event.
            this.Invoke((System.Action)(() =>
            {
                this.Invalidate(mGuiKeys["Replay"].Bounds);
            }));
            // Detaches the handlers so a later replay does not subscribe them twice.
            mRecorder.NoteEnd -= new NoteEndEventHandler(mRecorder_NoteEnd);
            mRecorder.NoteStart -= new NoteStartEventHandler(mRecorder_NoteStart);
            mRecorder.PlaybackEnded -= new PlaybackEndedEventHandler(mRecorder_PlaybackEnded);
            
        }

        private void mRecorder_NoteStart(object sender, NoteEventArgs e)
        {
            // Key presses touch controls and repaint, so they are marshalled onto the form's
            // thread.
            this.Invoke((System.Action)(() => 
            {
                PressKey(e.Note, e.Finger, e.Octave);
            }));
        }

        private void mRecorder_NoteEnd(object sender, NoteEventArgs e)
        {
            this.Invoke((System.Action)(() =>
            {
                ReleaseKey(e.Finger);
            }));
        }

        #endregion

        #region Scale management
        /// <summary>
        /// Builds 0–8 and then inserts the sharp indices between them, giving
        /// 0,1,9,2,10,3,4,11,5,12,6,13,7,8,14; the last insert at 14 appends to the end.
        /// </summary>
        private void InitScale()
        {
            mScale = new List<int>();
            for (int i = 0; i < 9; i++)
                mScale.Add(i);
            mScale.Insert(2, 9);
            mScale.Insert(4, 10);
            mScale.Insert(7, 11);
            mScale.Insert(9, 12);
            mScale.Insert(11, 13);
            mScale.Insert(14, 14);
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CSimplePiano));
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(240, 320);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.Black;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.pictureBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(240, 320);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.Color.Black;
            this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.label1.Font = new System.Drawing.Font("Tahoma", 24F, System.Drawing.FontStyle.Regular);
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(240, 41);
            this.label1.Text = "SimplePiano";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // CSimplePiano
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoScroll = true;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(240, 320);
            this.ControlBox = false;
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Location = new System.Drawing.Point(0, 0);
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.MinimizeBox = false;
            this.Name = "CSimplePiano";
            this.Text = "SimplePiano";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.Mouse_Up);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CSimplePiano_Paint);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.Mouse_Down);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CSimplePiano_Closing);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.Mouse_Move);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private void CSimplePiano_Paint(object sender, PaintEventArgs e)
        {
            // Only the invalidated clip rectangle is redrawn, which is why key and button changes
            // invalidate just their own bounds.
            DrawInterface(e.Graphics, e.ClipRectangle);
        }
    }
}
