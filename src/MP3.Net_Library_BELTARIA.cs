/*
 * Turns an audio engine stored as bytes inside the assembly into a Windows Forms control. On
 * construction it writes those bytes to a numbered DLL file under the temp folder, loads it, and
 * looks up one export. Every later operation calls that export through CallWindowProc, with a
 * command string and up to three arguments. Most public members are thin command wrappers, and
 * many getters repeat their call while the engine answers -1, pumping messages with
 * Application.DoEvents in between. Four UI timers, started by OpenFile and PlayFile, poll the
 * engine and turn what they read into the control's events; timer1 stops all four when playback
 * ends. Dispose unloads the engine and deletes the extracted file, and most members return early
 * while the export pointer dllfunction is 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;

using System.Windows.Forms;
using System.IO;
using System.Reflection;

namespace MP3NetLibrary {
    /// <summary>
    /// The class is both the visible control and the owner of one loaded engine. Each instance
    /// extracts and loads its own copy of the DLL and keeps its own export pointer. The instance
    /// and file-number counters are static, so all instances share them.
    /// </summary>
    public class RSPMP3Net : UserControl {
        /// <summary>
        /// All four declarations bind the same user32 function, which calls the function pointer in
        /// lpPrevWndFunc with the other four arguments. Here that pointer is the engine export, so
        /// the Hwnd slot carries a command name such as "open" and the remaining slots carry that
        /// command's arguments. The overloads differ only in how those arguments are marshaled.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CallWindowProc", SetLastError = false)]
        static extern int CallWindowProcint(
            int lpPrevWndFunc, string Hwnd, int msg, int wParam, int lParam);

        /// <summary>
        /// String arguments are passed as null-terminated character pointers. Callers that have
        /// nothing to pass for a slot send " " or "".
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CallWindowProc", SetLastError = false)]
        static extern int CallWindowProcString(
            int lpPrevWndFunc, string Hwnd, string msg, string wParam, string lParam);

        /// <summary>
        /// StringBuilder arguments are passed as writable buffers that the engine fills. The
        /// capacity each caller gives (300 or 3000 characters here) sets how much room the engine
        /// gets, and callers read the text back with ToString after the call.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CallWindowProc", SetLastError = false)]
        static extern int CallWindowProcStringBuilder(
            int lpPrevWndFunc, string Hwnd, StringBuilder msg, StringBuilder wParam, StringBuilder lParam);

        /// <summary>
        /// Takes two output buffers plus a plain integer in the last slot; Generate_ID3v1Genre uses
        /// that integer to pass the genre index.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "CallWindowProc", SetLastError = false)]
        static extern int CallWindowProcStringBuilder2(
            int lpPrevWndFunc, string Hwnd, StringBuilder msg, StringBuilder wParam, int lParam);

        /// <summary>
        /// createdll uses GetProcAddress to look up the export "interface1" in the loaded module.
        /// Dispose uses FreeLibrary to release the module before the file is deleted, because the
        /// file cannot be removed while the module is still mapped.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern int GetProcAddress(Int32 hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        static extern int FreeLibrary(int hLibModule);

        [DllImport("kernel32", SetLastError = true)]
        static extern int LoadLibraryA(string lpLibFileName);
        [DllImport("kernel32")]
        static extern int OutputDebugString(string data);
        [DllImport("kernel32")]
        static extern int IsDebuggerPresent();
        
        /// <summary>
        /// GetTempPath writes the user's temp folder into the buffer, with a trailing backslash.
        /// That is why callers can append the subfolder name directly.
        /// </summary>
        [DllImport("kernel32", SetLastError=false)]
        static extern int GetTempPath(int size, StringBuilder temp);

        /// <summary>
        /// Called directly rather than through the engine, so GetNumberofWaveOutDevices works even
        /// when the engine failed to load.
        /// </summary>
        [DllImport("winmm.dll", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern int waveOutGetNumDevs();
               
        /// <summary>
        /// Used only by the method that opens a web page in the default browser. Its return value
        /// is ignored.
        /// </summary>
        [DllImport("shell32.dll", EntryPoint = "ShellExecuteA", CharSet = CharSet.Ansi, ExactSpelling = true, SetLastError = true)]
        static extern int ShellExecute(int Hwnd, string lpOperation, string lpFile,
           string lpParameters, string lpDirectory, int nShowCmd);

       
        /// <summary>
        /// already is 1 once createdll has run for this control; createdll returns 1 at once while
        /// it is set, and every failure path resets it to 0.
        /// </summary>
        static int instance; static int dllnumber; int already = 0;
        /// <summary>
        /// dlltoload holds the module handle and dllfunction the export address. Both stay 0 until
        /// loading succeeds, and Dispose sets them back to 0 after it unloads.
        /// </summary>
        int dlltoload = 0; int dllfunction = 0;
        /// <summary>
        /// Set to true when PlayFile starts playback. timer1's end branch and CancelPlayback clear
        /// it, which is what releases the waiting loop in PlayFile when Wait is true.
        /// </summary>
        bool FinishExecution = false;
        /// <summary>
        /// Static value that checkpassed forwards to the engine before each open or play.
        /// </summary>
        static int TheCRC;
        /// <summary>
        /// Mirrors the last argument given to EnableSpectrumAnalyzer; timer3 polls the ten bands
        /// and the peak only while it is true.
        /// </summary>
        bool EnabledSpec = false;
        /// <summary>
        /// Set to 1 by OpenFile and to 0 by PlayFile and ResumePlayback. While it is above 0, an
        /// engine status of 1000 is reported as "stop", so a file that was only opened does not
        /// read as playing.
        /// </summary>
        int Flagdeopen;
        int openfilealready;
        /// <summary>
        /// Re-entry guard shared by both PlayFile overloads. It stays 1 for the whole waiting loop,
        /// so an event handler that calls PlayFile during that wait gets error 99.
        /// </summary>
        int playfilealready;
        /// <summary>
        /// Last engine status seen by timer1, so Status events fire only when the value changes.
        /// </summary>
        int oldstatusvalue;
        /// <summary>
        /// Comma-joined snapshot of the media details, built by timer2 and compared on each tick,
        /// so MediaFileSettings fires only when one of them changes.
        /// </summary>
        string oldmediasettings;
        /// <summary>
        /// Events raised by the timers run on the thread that owns the control, because Windows
        /// Forms timers tick through its message loop.
        /// </summary>
        public delegate void BufferizingEventHandler(object Sender, BufferizingEventArgs e);
        public delegate void DebugInformationEventHandler(object Sender, DebugInformationEventArgs e);
        public delegate void ErrorCodeEventHandler(object sender, ErrorCodeEvent e);
        public delegate void FinishedEventHandler(object Sender, EventArgs e);
        public delegate void ID3v1GenreListEventHandler(object Sender, ID3v1GenreListEventArgs e);
        public delegate void MediaFileSettingsEventHandler(object Sender, MediaFileSettingsEventArgs e);
        public delegate void PeakLevelEventHandler(object sender, PeakLevelEvent e);
        public delegate void PlayBackPositionEventHandler(object Sender, PlayBackPositionEventArgs e);
        public delegate void ProgressEventHandler(object Sender, ProgressEventArgs e);
        public delegate void ProgressMillisecondsEventHandler(object Sender, ProgressMillisecondsEventArgs e);
        public delegate void SpectrumAnalyzerEventHandler(object sender, SpectrumAnalyzerEvent e);
        public delegate void StatusEventHandler(object sender, StatusEvent e);
        public delegate void TimePositionEventHandler(object Sender, TimePositionEventArgs e);
        public delegate void TimePositionMillisecondsEventHandler(object Sender, TimePositionMillisecondsEventArgs e);

        /// <summary>
        /// createdll runs before InitializeComponent, so the timers do not exist yet while the
        /// engine loads. If loading fails the control is still built, and its members become
        /// no-ops.
        /// </summary>
        public RSPMP3Net() {
            createdll();
            InitializeComponent();
        }

        public void About() {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "aboutbox", 0, 0, 0);
        }

        /// <summary>
        /// When the text starts with a double quote, this drops the first and the last character
        /// and keeps the rest. For example, "\"a b\"" becomes "a b". Text that does not start with
        /// a quote is left unchanged.
        /// </summary>
        private void stripparentesis(ref string data) {
            if (data.StartsWith("\"")) {
                char[] mychars = data.ToCharArray();
                string newdata = "";
                for (int a = 1; a < mychars.Length - 1; a++) {
                    newdata += mychars[a];
                }
                data = newdata;
            }
        }

        /// <summary>
        /// Drops one trailing thechar if present. For example, "C:\\Temp\\ValvaTia\\" becomes
        /// "C:\\Temp\\ValvaTia". This lets the folder path be treated as a file name.
        /// </summary>
        private void removelastchar(ref string data, char thechar) {
            if (data.EndsWith(thechar.ToString())) {
                char[] mychars = data.ToCharArray();
                string newdata = "";
                for (int a = 0; a < mychars.Length - 1; a++) {
                    newdata += mychars[a];
                }
                data = newdata;
            }
        }

        /// <summary>
        /// filetodelete and foldertodelete record the extracted DLL path and its folder. Dispose
        /// treats a non-empty filetodelete as the sign that extraction got far enough to need
        /// cleanup.
        /// </summary>
        string filetodelete = "";
        string foldertodelete = "";
        /// <summary>
        /// Last input path passed to PlayFile.
        /// </summary>
        string SaveFile = "";

        /// <summary>
        /// Returns 1 when the engine is loaded, or was already loaded for this control, and 0 on
        /// any failure; a failure also shows a message box. The flow is: pick a numbered file name
        /// in the temp subfolder, try to delete a leftover file of that name, keep an existing file
        /// only if it matches the embedded bytes exactly, otherwise write a fresh copy, and then
        /// load it and look up the export.
        /// </summary>
        int createdll() {
            bool sucess = false;
            if (already != 0) { return 1; }
            // The embedded engine image; it is written to disk byte for byte and compared against
            // any existing file.
            byte[] filedll = Resource1.rspov;

            string thefilename = "";
            int loadedcorrectly = 0;
            StringBuilder sb = new StringBuilder(300);
            GetTempPath(300, sb);
            thefilename = sb.ToString();

            // instance counts the live controls, and Dispose decrements it. dllnumber never goes
            // down, so each control uses its own DLL file name even after another is disposed. For
            // example, a second control on the same form gets a name ending in "2.dll".
            instance++; dllnumber++;

            thefilename += "ValvaTia\\";

            
            // A plain file sitting where the subfolder should be would block CreateDirectory.
            // Setting the attribute to Archive clears read-only so the delete can go through. If
            // the path is missing or is already a folder, one of the calls throws and the empty
            // catch moves on.
            foldertodelete = thefilename;
            string newfolder = thefilename;

            try {
                removelastchar(ref newfolder, '\\');
                File.SetAttributes(newfolder, FileAttributes.Archive);
                File.Delete(newfolder);
            }
            catch { }

            // CreateDirectory also succeeds when the folder already exists; other failures surface
            // later, when the file is written.
            try {
                Directory.CreateDirectory(thefilename);
            }
            catch { }


            // For example, with an assembly file "MP3NetLib.dll" and number 1, the result is
            // "<temp>\ValvaTia\MP3NetLib_3.1.0.1.dll".
            thefilename = thefilename + stripfilename() + dllnumber.ToString() + ".dll";

            filetodelete = thefilename;

                try {
                // Removes a file left by an earlier run. If the file is still loaded elsewhere,
                // the delete throws and the file remains, so only then does the File.Exists branch
                // below do its comparison.
                File.Delete(thefilename);
                }
                catch { }
            
            
            // Marked before loading so that a second call returns at once. Each failure branch
            // clears it again, so a later call can retry.
            already = 1;
            try {

                // A leftover file is reused only when it matches the embedded image exactly. The
                // length is checked first, and the bytes are compared only when the lengths agree.
                if (File.Exists(thefilename)) {

                    using (FileStream sw = File.Open(thefilename, FileMode.Open,
    FileAccess.Read))
                    {
                        sw.Seek(0, SeekOrigin.End);
                        if (sw.Position == filedll.Length){
                            sw.Seek(0, SeekOrigin.Begin);
                            sucess = StreamMatches(sw, filedll);
                        }
                    }

                    // An identical copy is loaded in place; any difference leads to deletion and a
                    // fresh write below.
                    if (sucess) {
                        dlltoload = LoadLibraryA(thefilename);
                        if (dlltoload == 0) {
                            MessageBox.Show("Unable to load a required embedded dll , please contact the developer", "BELTARIA Software");
                            already = 0;
                            return 0;
                        }
                        else {
                            // If the export is missing, dllfunction stays 0 and the method still
                            // returns 1, so the control loads but every engine command becomes a
                            // no-op.
                            dllfunction = GetProcAddress(dlltoload, "interface1");
                            if (dllfunction != 0) {
                                // Tells the engine the full path of the file it was loaded from.
                                CallWindowProcString(dllfunction, "dlltoloadok", thefilename, " ", " ");
                            }

                        }
                        return 1;
                    }
                    else {
                       
                        // A mismatched file is deleted before being rewritten; if it is locked,
                        // the delete throws and the outer catch reports failure.
                        File.Delete(thefilename);
                    }
                }

                // File.Create truncates any existing file, so the written file holds exactly the
                // embedded bytes.
                using (FileStream fs = File.Create(thefilename))
                {
                    fs.Write(filedll, 0, filedll.Length);
                    loadedcorrectly = 1;

                }
                if (File.Exists(thefilename)) {
                    dlltoload = LoadLibraryA(thefilename);
                    loadedcorrectly = 1;
                    if (dlltoload == 0) {
                        MessageBox.Show("Unable to load a required embedded dll , please contact the developer", "BELTARIA Software");
                        already = 0;
                        loadedcorrectly = 0;
                    }
                    else {
                        dllfunction = GetProcAddress(dlltoload, "interface1");
                        if (dllfunction != 0) {
                            CallWindowProcString(dllfunction, "dlltoloadok", thefilename, " ", " ");
                        }
                    }
                }
                else {
                    // The file vanished after being written, so the method reports failure without
                    // a message box.
                    already = 0;
                    loadedcorrectly = 0;
                }
                return loadedcorrectly;
            }
            catch {
                MessageBox.Show("Unable to load a required embedded dll , please contact the developer", "BELTARIA Software");
                already = 0;
                return 0;
            }
        }

        /// <summary>
        /// Compares the stream with expected in 8192-byte chunks. It returns false at the first
        /// differing byte or when the stream holds more bytes than expected, and true only when the
        /// lengths match exactly. For example, with a 10000-byte array, the first read takes 8192
        /// bytes and the second 1808, so offset reaches 10000 and the result is true.
        /// </summary>
        private static bool StreamMatches(Stream stream, byte[] expected) {
            byte[] buffer = new byte[8192];
            int offset = 0;
            int read;
            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0) {
                // Read may return fewer bytes than asked, so offset advances by the real count and
                // this check keeps the index inside expected.
                if (offset + read > expected.Length) { return false; }
                for (int i = 0; i < read; i++) {
                    if (buffer[i] != expected[offset + i]) { return false; }
                }
                offset += read;
            }
            return offset == expected.Length;
        }

        /// <summary>
        /// Hides the control whenever Windows changes its focus or keyboard cue state, so it is not
        /// seen at run time.
        /// </summary>
        private void rspmp3net_ChangeUICues(object sender, System.Windows.Forms.UICuesEventArgs e) {
            this.Visible = false;
        }

        private void rspmp3net_Load(object sender, EventArgs e) {


        }
        /// <summary>
        /// Stops playback and notifies listeners. All four timers are stopped first, so no tick
        /// polls the engine during the cancel. Zero peak and spectrum values are sent so any meters
        /// drop at once. A "stop" Status event is raised only when the engine was playing or paused
        /// beforehand.
        /// </summary>
        public void CancelPlayback() {
            if (0 == dllfunction) { return; }
             // The first timer line runs before the others and before the check on Status, so the
             // timers always stop even when no listener is attached.
             timer1.Enabled = false;
            timer2.Enabled = false;
            timer3.Enabled = false;
            timer4.Enabled = false;
            FinishExecution = false;
            bool wasplaying = false;
            //Give the user a feedback so that there is a indication
            //that the player is stopped
            if (PeakLevel != null) {
                PeakLevelEvent mypeakevent = new PeakLevelEvent();
                mypeakevent.LeftChannel = 0;
                mypeakevent.RightChannel = 0;
                try {
                    this.PeakLevel(this, mypeakevent);
                }
                catch { }
            }
            if (SpectrumAnalyzer != null) {
                SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                myspectrumevent.f1000 = 0;
                myspectrumevent.f12000 = 0;
                myspectrumevent.f14000 = 0;
                myspectrumevent.f16000 = 0;
                myspectrumevent.f170 = 0;
                myspectrumevent.f3000 = 0;
                myspectrumevent.f310 = 0;
                myspectrumevent.f60 = 0;
                myspectrumevent.f600 = 0;
                myspectrumevent.f6000 = 0;
                myspectrumevent.peak = 0;
                try {
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }
                catch { }
            }
            // Status codes above 999 are 1000 for play and 1001 for paused, as GetStatus maps
            // them. For example, cancelling a paused file (1001) still raises the "stop" event.
            int value = CallWindowProcint(dllfunction, "intreturn", 0, 0, 0);
            if (value > 999) {
                wasplaying = true;
            }
            // The engine answers -1 while it is busy, so "cancel" is repeated until it answers
            // anything else; this loop does not pump messages.
            do {
                value = CallWindowProcint(dllfunction, "cancel", 0, 0, 0);
            }
            while (-1 == value);
          
            if (wasplaying) {
                try {
                    //Notify the caller that the playback has stopped
                    if (Status != null) {
                        StatusEvent e = new StatusEvent();
                        e.StatusValue = "stop";
                        this.Status(this, e);
                    }
                   
                }
                catch { }
            }
        }
        /// <summary>
        /// The queue is a single engine setting under the key "queue", so a second call replaces
        /// the first entry instead of adding to it.
        /// </summary>
        public void AddToQueue(string Filename) { 
            Savesettings("queue", Filename);
           
        }
        public void AddItemToPlaylist() {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "additemplaylist", 0, 0, 0);
        }
        /// <summary>
        /// Hands the key and value to the engine, which stores them; the third slot is sent empty.
        /// </summary>
        public void Savesettings(string key, string Value) {
            if (0 == dllfunction) { return; }
            string empty = "";


            CallWindowProcString(dllfunction, "savesettings", key, Value, empty);

        }

        /// <summary>
        /// Returns "" when the engine is missing, not Default. When the engine answers 0, the
        /// method returns the text the engine wrote into the second buffer; any other answer
        /// returns Default.
        /// </summary>
        public string Getsettings(string key, string Default) {
            if (0 == dllfunction) { return ""; }
            int success;
            
            StringBuilder valueex = new StringBuilder(3000);
            StringBuilder keyex = new StringBuilder(3000);
            StringBuilder newDefaultex = new StringBuilder(3000);
            // The key is copied into a 3000-character buffer so it travels in the same writable
            // form as the output buffers.
            keyex.Append(key);
            success = CallWindowProcStringBuilder(dllfunction, "getsettings", keyex, newDefaultex, valueex);
            string ret = "";
            if (0 == success) {
                ret = newDefaultex.ToString();
            }
            else {
                ret = Default;
            }
           
            return ret;
        }

        /// <summary>
        /// Returns true only when the engine answers 1. The call is retried, with message pumping,
        /// while the answer is -1.
        /// </summary>
        public bool CanSeek() {
            if (0 == dllfunction) { return false; }
            bool ret = false;
            int result = 0;
            do {              
                result = CallWindowProcint(dllfunction, "canseek", 0, 0, 0);
                if (-1 != result) { break; }
                Application.DoEvents();
               
            } while (1 == 1);
            ret = false;
            if (1 == result) { ret = true; }            
            return ret;
        }
        /// <summary>
        /// Sends TheCRC to the engine; OpenFile and both PlayFile overloads call this before
        /// anything else.
        /// </summary>
        private void checkpassed() {
            if (0 == dllfunction) { return; }
            int checker = 0;
            checker = TheCRC;
            CallWindowProcint(dllfunction, "checkpassed", checker, 0, 0);
        }
        /// <summary>
        /// Turns the engine's answer into a flag. An answer of 4 becomes 0, and every other answer,
        /// including 0, becomes 1.
        /// </summary>
        public int CheckVolumeTag(string Filename) {
            if (0 == dllfunction) { return 0; }
            int result = 0;
            int ret = 0;
            result = CallWindowProcString(dllfunction, "checkvolumetag", Filename, " ", " ");
            if (4 == result) { ret = 0; }
            else
            {
                ret = 1;
            }
            
            return ret;
        }

        /// <summary>
        /// Builds the base name for the extracted DLL from the assembly file name. The loop takes
        /// the text after the last backslash or directory separator, and the last four characters
        /// (the extension) are then replaced by "_3.1.0.". Names of four characters or fewer keep no
        /// extension cut. An empty result falls back to "valvatia".
        /// </summary>
        string stripfilename() {

            System.Type thistype = typeof(RSPMP3Net);

           // Location is an empty string for an assembly loaded from bytes. The loop then finds no
           // characters, and the fallback name below is used.
           string thefilename = thistype.Assembly.Location;
           string newname = "";
            for (int a = thefilename.Length - 1; a > -1; a--) {
                if ('\\' == thefilename[a] || Path.DirectorySeparatorChar == thefilename[a]) { break; }
                newname = thefilename[a].ToString() + newname;

            }
            if (newname.Length > 4) {
                newname = newname.Remove(newname.Length - 4);
                newname += "_3.1.0.";
            }
            if (newname.Length == 0) {
                newname = "valvatia";
            }
            return newname;
        }
        /// <summary>
        /// Returns the title from the assembly's AssemblyTitleAttribute, or "rspmp3library" when
        /// there is none. Only one title attribute is allowed on an assembly, so the first match is
        /// the only one.
        /// </summary>
        public string ControlName() {
            System.Type thistype = typeof(RSPMP3Net);
            System.Reflection.Assembly asm = thistype.Assembly;

            string controlname = "rspmp3library";
            foreach (System.Attribute attr in Attribute.GetCustomAttributes(asm))
            {


                if (attr.GetType() == typeof(System.Reflection.AssemblyTitleAttribute))
                {
                    controlname = ((System.Reflection.AssemblyTitleAttribute)attr).Title;
                    return controlname;
                }
            }

            return controlname;
        }
        /// <summary>
        /// Replaces each space with an underscore and appends one trailing underscore. For example,
        /// "My Player" becomes "My_Player_".
        /// </summary>
        string replacechar(string input) {
            string ret = "";
            for (int a = 0; a < input.Length; a++) {
                char newchar = input[a];
                if (' ' == newchar) { newchar = '_'; }
                ret += newchar;
            }

            return ret + "_";
        }

        string getassemblyname() {
            string assemblyname = ControlName();
            string newname = replacechar(assemblyname);
           
            return newname;
        }

        /// <summary>
        /// Maps an internal code to a number and description and raises ErrorCode with them.
        /// Unknown codes report 255. Code 0 is also raised, as "No error", so listeners receive an
        /// ErrorCode event each time timer1 sees a normal end.
        /// </summary>
        private void PrintError(int Value) {
            int errornumber;
            string errordescription;
            switch (Value) {
                case 0: errornumber = 0; errordescription = "No error"; break;
                case 2: errornumber = 2; errordescription = "The input file is the same as the output"; break;
                case 3: errornumber = 3; errordescription = "The input file is empty "; break;
                case 4: errornumber = 4; errordescription = "The outputfile file is empty "; break;
                case 5: errornumber = 5; errordescription = "The input file or path is invalid"; break;
                case 6: errornumber = 6; errordescription = "The output file or path is invalid"; break;
                case 20: errornumber = 20; errordescription = "Cannot open media file"; break;
                case 29: errornumber = 29; errordescription = "No valid devices in the system"; break;
                case 23: errornumber = 23; errordescription = "Input does not appear to be a wav file"; break;
                case 24: errornumber = 24; errordescription = "Error reading first page of Ogg bitstream data"; break;
                case 25: errornumber = 25; errordescription = "Error reading initial header packet"; break;
                case 26: errornumber = 26; errordescription = "This Ogg bitstream does not contain Vorbis"; break;
                case 27: errornumber = 27; errordescription = "Corrupt secondary header"; break;
                case 28: errornumber = 28; errordescription = "End of file before finding all Vorbis headers!"; break;
                case 22: errornumber = 22; errordescription = "Error opening waveout"; break;
                case 30: errornumber = 30; errordescription = "Only PCM wav files can play"; break;
                case 41: errornumber = 41; errordescription = "Failed to open input file"; break;
                case 42: errornumber = 42; errordescription = "Failed to open output file"; break;
                case 43: errornumber = 43; errordescription = "Failed to open input as vorbis"; break;
                case 44: errornumber = 44; errordescription = "Error writing wav header"; break;
                case 45: errornumber = 45; errordescription = "Error writing to file"; break;
                case 46: errornumber = 46; errordescription = "Invalid priority value"; break;
                case 47: errornumber = 47; errordescription = "Invalid number of bits per sample"; break;
                case 49: errornumber = 49; errordescription = "Invalid MPEG file"; break;
                case 50: errornumber = 50; errordescription = "Invalid number of channels"; break;
                case 51: errornumber = 51; errordescription = "Invalid sample rate"; break;
                case 52: errornumber = 52; errordescription = "Invalid speed value , it range from 0 to 100"; break;
                case 53: errornumber = 53; errordescription = "Invalid spectrum analyzer mode"; break;
                case 99: errornumber = 99; errordescription = "Already open  , cancel first"; break;
                case 98: errornumber = 98; errordescription = "Already playing , cancel first"; break;
                case 101: errornumber = 101; errordescription = "Decoder in use , try after the decoder is free"; break;
                case 300: errornumber = 300; errordescription = "Tampering detected , please reinstall the OCX"; break;
                case 255: errornumber = 255; errordescription = "Unexpected error"; break;
                default: errornumber = 255; errordescription = "Unexpected error"; break;
            }
            // The argument object is created even when no handler is attached. Exceptions thrown
            // by handlers are swallowed.
            ErrorCodeEvent myerrorcodeevent = new ErrorCodeEvent();
            try {
                if (ErrorCode != null) {
                    myerrorcodeevent.ErrorDescription = errordescription;
                    myerrorcodeevent.ErrorNumber = errornumber;
                    this.ErrorCode(this, myerrorcodeevent);
                }
            }
            catch { }

        }
        /// <summary>
        /// Checks run in a fixed order, and each failure raises ErrorCode and returns. The order
        /// is: same input and output, empty input, empty output, then missing input. The conversion
        /// result, or 101 when the engine is busy, always goes through PrintError.
        /// </summary>
        public void ConvertMP3ToWav(String Filename, String DestinationWavFile)
        {
            if (0 == dllfunction) { return; }
            // Paths are compared in lower case, so "A.MP3" and "a.mp3" count as the same file. Two
            // empty strings are equal here too, so they report error 2 rather than error 3.
            string Inputfile = Filename.ToLower();
            string Outputfile = DestinationWavFile.ToLower();
            if (Inputfile == Outputfile)
            {
                PrintError(2);
                return;
            }
            if (0 == Filename.Length)
            {
                PrintError(3);
                return;
            }
            if (0 == DestinationWavFile.Length)
            {
                PrintError(4);
                return;
            }

            // The existence check uses the path as given, not the lower-case copy.
            if (!File.Exists(Filename))
            {
                PrintError(5);
                return;
            }
            int val = 0;
            val = CallWindowProcString (dllfunction, "converttowav", Filename, DestinationWavFile, " ");
            // -1 means the engine is busy. It is reported as 101, and unlike the getters this call
            // is not retried.
            if (-1 == val) {
                //decoder is in use
                val = 101;
            }
                
                // A result of 0 reaches listeners as "No error".
                PrintError(val);
        }
        /// <summary>
        /// Restarts timer4 with a three-second interval, so the next PlayBackPosition event waits
        /// while the user drags a slider. timer4_Tick sets the interval back to one second after it
        /// fires.
        /// </summary>
        public void DisableSliderUpdateDuringSeek()
        {
            timer4.Enabled = false;
            timer4.Interval = 3000;
            timer4.Enabled = true;
        }
        /// <summary>
        /// The engine command takes an enable flag, so a true argument here sends 0 and a false
        /// argument sends 1.
        /// </summary>
        public void DisableVBR(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "enablevbr", 0, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "enablevbr", 1, 0, 0);
            }
        }
        public void DoubleBuffer(bool eenable)
        {
           
            if (eenable)
            {
                CallWindowProcint(dllfunction, "doublebuffer", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "doublebuffer", 0, 0, 0);
            }
        }

        /// <summary>
        /// Every effect toggle of this form first sends 0 to switch the effect off, then sends 1
        /// only when enabling. Enabling therefore always passes through an explicit off.
        /// </summary>
        public void DSP2Echo(bool eenable)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "dsp2echo", 0, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "dsp2echo", 1, 0, 0);
            }
        }
        public void DSP2Echo3(bool eenable)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "echo3", 0, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "echo3", 1, 0, 0);
            }
        }

        public void DSP2Echo4(bool eenable)
        {

            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "echo4", 0, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "echo4", 1, 0, 0);
            }
        }

        /// <summary>
        /// Delay is sent with both the on and the off command.
        /// </summary>
        public void EnableEcho(bool eenable, int Delay)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "enableecho", 1, Delay, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "enableecho", 0, Delay, 0);
            }
        }
        public void EnableEqualizer(bool eenable)
        {
            if (0 == dllfunction) { return; }

            if (eenable)
            {
                CallWindowProcint(dllfunction, "enableequalizer", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "enableequalizer", 0, 0, 0);
            }
        }
        /// <summary>
        /// The four normalization methods send the same two commands with different flags. The
        /// first argument of "analizemode" is 1 only in the WriteTAG variants. The second argument
        /// of both commands is 1 only in the Fast variants. For example, the fast write-tag enable
        /// sends "analizemode" 1,1 and then "onthefly" 1,1.
        /// </summary>
        public void EnableOnTheFlyVolumeNormalization(bool eenable)
        {
            if (eenable)
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 0, 0);
                CallWindowProcint(dllfunction, "onthefly", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 0, 0);
                CallWindowProcint(dllfunction, "onthefly", 0, 0, 0);
            }
        }
        /// <summary>
        /// Disabling sends analize mode 0 with fast flag 0, the same pair the plain variant sends.
        /// </summary>
        public void EnableOnTheFlyVolumeNormalizationAndWriteTAG(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "analizemode", 1, 0, 0);
                CallWindowProcint(dllfunction, "onthefly", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 0, 0);
                CallWindowProcint(dllfunction, "onthefly", 0, 0, 0);
            }
        }
        /// <summary>
        /// The fast flag 1 is sent even when disabling.
        /// </summary>
        public void EnableOnTheFlyVolumeNormalizationAndWriteTAGFast(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "analizemode", 1, 1, 0);
                CallWindowProcint(dllfunction, "onthefly", 1, 1, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 1, 0);
                CallWindowProcint(dllfunction, "onthefly", 0, 1, 0);
            }
        }
        /// <summary>
        /// Analize mode stays 0 in both branches; only the "onthefly" flag changes.
        /// </summary>
        public void EnableOnTheFlyVolumeNormalizationFast(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 1, 0);
                CallWindowProcint(dllfunction, "onthefly", 1, 1, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "analizemode", 0, 1, 0);
                CallWindowProcint(dllfunction, "onthefly", 0, 1, 0);
            }
        }
        public void EnablePreamplifier(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "enablepreamp", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "enablepreamp", 0, 0, 0);
            }
        }
        public void EnableRepeatPlaylist(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "setrepeatmodeplaylist", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "setrepeatmodeplaylist", 0, 0, 0);
            }
        }
        /// <summary>
        /// Records the flag first, so timer3 stops or starts reading bands on its next tick, and
        /// then switches the engine.
        /// </summary>
        public void EnableSpectrumAnalyzer(bool eenable)
        {
            if (0 == dllfunction) { return; }
            EnabledSpec = eenable;
            if (eenable)
            {
                CallWindowProcint(dllfunction, "fftenable", 1, 0, 0);
            }
            else
            {


                //Give the user a feedback so that there is a indication
                //that the spectrum is turning off
                if (SpectrumAnalyzer != null)
                {
                    try
                    {
                        SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                        myspectrumevent.f1000 = 0;
                        myspectrumevent.f12000 = 0;
                        myspectrumevent.f14000 = 0;
                        myspectrumevent.f16000 = 0;
                        myspectrumevent.f170 = 0;
                        myspectrumevent.f3000 = 0;
                        myspectrumevent.f310 = 0;
                        myspectrumevent.f60 = 0;
                        myspectrumevent.f600 = 0;
                        myspectrumevent.f6000 = 0;
                        myspectrumevent.peak = 0;
                        this.SpectrumAnalyzer(this, myspectrumevent);
                    }
                    catch { }
                }
                // A zero event goes out before the engine is switched off, so meters show silence
                // and are not left frozen on the last bands.
                CallWindowProcint(dllfunction, "fftenable", 0, 0, 0);
            }
        }

        public void EnableSurround(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "surround", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "surround", 0, 0, 0);
            }
        }
        public void EnableSurround2(bool eenable, int Range)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "surround2", 1, Range, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "surround2", 0, Range, 0);
            }
        }
        public void EnableVoiceRemoval(bool eenable)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcint(dllfunction, "enablevoiceremoval", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "enablevoiceremoval", 0, 0, 0);
            }
        }
        /// <summary>
        /// Two calls: the output path goes first, then the input path together with the password.
        /// </summary>
        public void EncryptFile(String Inputfile, String OutPutFile, String Password)
        {
            if (0 == dllfunction) { return; }
            // Adds one more null character on top of the terminator the marshaler already appends.
            Password += "\0";

            CallWindowProcString(dllfunction, "encryptfileok", OutPutFile, " ", "");
            CallWindowProcString(dllfunction, "encryptfileok2", Inputfile, Password, "");
        }
        /// <summary>
        /// Sends the ten bands by index, from 0 for the 60 band up to 9 for the 16000 band. A final
        /// call with index 20 and value 0 follows them.
        /// </summary>
        public void EqualizerSettings(int Band60, int Band170, int Band310, int Band600, int Band1000, int Band3000, int Band6000, int Band12000, int Band14000, int Band16000)
        {
            if (0 == dllfunction) { return; }


            CallWindowProcint(dllfunction, "equalizerset", 0, Band60, 0);
            CallWindowProcint(dllfunction, "equalizerset", 1, Band170, 0);
            CallWindowProcint(dllfunction, "equalizerset", 2, Band310, 0);
            CallWindowProcint(dllfunction, "equalizerset", 3, Band600, 0);
            CallWindowProcint(dllfunction, "equalizerset", 4, Band1000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 5, Band3000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 6, Band6000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 7, Band12000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 8, Band14000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 9, Band16000, 0);
            CallWindowProcint(dllfunction, "equalizerset", 20, 0, 0);
        }
        /// <summary>
        /// Follows the off-then-on pattern, and Value is sent with both calls.
        /// </summary>
        public void ExtraEstereo(bool eenable, int Value)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "extraestereo", 0, Value, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "extraestereo", 1, Value, 0);
            }
        }
        private void FechaPlayer()
        {
            if (0 == dllfunction) { return; }

            CallWindowProcString(dllfunction, "closeplayer", " ", " ", " ");

        }
        public void Freeverb(bool eenable)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "freeverb", 0, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "freeverb", 1, 0, 0);
            }
        }
        public void FX_Panning(bool eenable)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "panning", 0, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "panning", 1, 0, 0);
            }
        }
        public event ID3v1GenreListEventHandler ID3v1GenreList;
        /// <summary>
        /// Raises ID3v1GenreList once with true and an empty name to mark the start, then once per
        /// genre name.
        /// </summary>
        public void Generate_ID3v1Genre()
        {
            if (0 == dllfunction) { return; }
            int counter;
            StringBuilder thegenrename = new StringBuilder(300);
            StringBuilder thegenrenumber = new StringBuilder(300);
            if (ID3v1GenreList != null)
            {

                this.ID3v1GenreList(this, new ID3v1GenreListEventArgs(true, ""));
            }
            // Indices 0 to 148 inclusive, so 149 names are requested.
            for (counter = 0; counter <= 148; counter++)
            {
                // The same two buffers are reused on every pass, so each call overwrites the
                // previous name before it is raised.
                CallWindowProcStringBuilder2(dllfunction, "generategenre", thegenrename, thegenrenumber, counter);

                if (this.ID3v1GenreList != null)
                {
                    try
                    {

                        this.ID3v1GenreList(this, new ID3v1GenreListEventArgs(false, thegenrename.ToString()));
                    }
                    catch { }
                }
            }

        }
        /// <summary>
        /// Returns the engine's answer as is.
        /// </summary>
        public int GenerateVolumeTag(string Filename)
        {
            if (0 == dllfunction) { return 0; }

            int success = CallWindowProcString(dllfunction, "writetag", Filename, "", " ");
            return success;
        }
        /// <summary>
        /// The dllfunction check sits inside the loop. If Dispose runs from a message handled by
        /// DoEvents and clears the pointer, the method then returns 0 instead of calling a freed
        /// export.
        /// </summary>
        public int GetBitrate()
        {
            int value = 0;
            do
            {
                if (0 == dllfunction) { return 0; }

                value = CallWindowProcString(dllfunction, "bitrate", " ", " ", " ");
                if (-1 != value) { break; }
                Application.DoEvents();
            } while (-1 == value);

            return value;
        }
        public int GetChannels()
        {
            int value = 0;
            do
            {
                if (0 == dllfunction) { return 0 ; }
                value = CallWindowProcString(dllfunction, "intchannels", " ", " ", " ");
                if (-1 != value) { break; }
                Application.DoEvents();
            } while (-1 == value);

            return value;
        }

        /// <summary>
        /// "getsecondss" (trailing s) is the seconds command and "getseconds" the milliseconds one,
        /// as the two properties show. timer1 and timer2 use the same pair, so swapping them would
        /// swap units.
        /// </summary>
        public int GetLength {
            get {
                if (0 == dllfunction) { return 0; }

                int value;

                do
                {
                    value = CallWindowProcString(dllfunction, "getsecondss", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);
                return value;
            }
        }


        /// <summary>
        /// Same retry loop as GetLength, but with the "getseconds" command.
        /// </summary>
        public int GetLengthMilliseconds {
            get {
                if (0 == dllfunction) { return 0; }

                int value;

                do
                {
                    value = CallWindowProcString(dllfunction, "getseconds", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);
                return value;
            }
        }

        /// <summary>
        /// Builds the first len characters one at a time; the time getters use it to cut the
        /// engine's text to 8 characters.
        /// </summary>
        private string VB_Left(string a, int len) {
            int t;
            string ret = "";
            for (t = 0; t < len; t++) {
                ret += a[t].ToString();
            }
            return ret;
        }

        /// <summary>
        /// Only the first buffer is read; the text is cut to 8 characters, matching the "00:00:00"
        /// form used to reset the progress events.
        /// </summary>
        public string GetLengthString {
            get {
                if (0 == dllfunction) { return ""; }

                int value;
                StringBuilder rettime;
                StringBuilder rethours;
                StringBuilder retminutes;
                do
                {
                    // Fresh buffers on each retry, so a busy answer cannot leave partial text
                    // behind.
                    rettime = new StringBuilder(300);
                    rethours = new StringBuilder(300);
                    retminutes = new StringBuilder(300);
                    value = CallWindowProcStringBuilder(dllfunction, "getsecondsstring", rettime, rethours, retminutes);
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);

                string thetime = VB_Left(rettime.ToString(), 8);
                return thetime;
            }
        }

        /// <summary>
        /// The three MPEG getters share one pattern: retry while -1, then return the text from the
        /// first buffer.
        /// </summary>
        public string GetMpegLayer()
        {
            if (0 == dllfunction) { return ""; }

            int value;
            StringBuilder lay;

            do
            {
                lay = new StringBuilder(300);
                StringBuilder b = new StringBuilder(300);
                StringBuilder c = new StringBuilder(300);
                value = CallWindowProcStringBuilder(dllfunction, "layer", lay, b, c);
                if (-1 != value) { break; }
                Application.DoEvents();
            } while (-1 == value);

            return lay.ToString();
        }

        public string GetMpegMode()
        {
            if (0 == dllfunction) { return ""; }

            int value;
            StringBuilder lay;
            do
            {
                lay = new StringBuilder(300);
                StringBuilder b = new StringBuilder(300);
                StringBuilder c = new StringBuilder(300);
                value = CallWindowProcStringBuilder(dllfunction, "mode", lay, b, c);
                if (-1 != value) { break; }
                Application.DoEvents();
            } while (-1 == value);

            return lay.ToString();

        }
        public string GetMpegVersion()
        {
            if (0 == dllfunction) { return ""; }

            int value;
            StringBuilder lay;
            do
            {
                lay = new StringBuilder(300);

                StringBuilder b = new StringBuilder(300);
                StringBuilder c = new StringBuilder(300);
                value = CallWindowProcStringBuilder(dllfunction, "mpegversion", lay, b, c);
                if (-1 != value) { break; }
                Application.DoEvents();
            } while (-1 == value);
            return lay.ToString();


        }
        /// <summary>
        /// Returns the engine's answer unchanged.
        /// </summary>
        public int GetNextItemPlaylist()
        {
            if (0 == dllfunction) { return 0; }
            int val = CallWindowProcint(dllfunction, "getnextitemplaylist", 0, 0, 0);
            return val;
        }
        /// <summary>
        /// Works without the engine loaded, since it calls the system directly.
        /// </summary>
        public int GetNumberofWaveOutDevices() {
            return waveOutGetNumDevs();
        }
        public int GetSamplerate()
        {
            int val = 0;
            do
            {
                if (0 == dllfunction) { return 0; }
                val = CallWindowProcString(dllfunction, "samplerate", " ", " ", " ");
                if (-1 != val) { break; }
                Application.DoEvents();
            } while (-1==val);
            
            return val;
        }
        public int GetShuffleNextItemPlaylist()
        {
            if (0 == dllfunction) { return 0; }
            int val = CallWindowProcint(dllfunction, "getshuffleitemplaylist", 0, 0, 0);
            return val;

        }
        /// <summary>
        /// Maps the engine status to text. 0 becomes "stop", 1000 becomes "play", 1001 becomes
        /// "paused", and any other value becomes "stop".
        /// </summary>
        public string GetStatus()
        {

            if (0 == dllfunction) { return ""; }

            int value = CallWindowProcString(dllfunction, "intreturn", " ", " ", " ");
            if (0 == value)
            {
                return "stop";
            }
            if (1000 == value)
            {
                // After OpenFile the engine may report 1000 while nothing plays; Flagdeopen turns
                // that into "stop" until PlayFile or ResumePlayback clears it.
                if (Flagdeopen > 0)
                {
                    return "stop";
                }
                return "play";
            }
            if (1001 == value)
            {
                return "paused";
            }
            return "stop";
        }
        /// <summary>
        /// Same mapping as GetStatus, returned as the enum below.
        /// </summary>
        public StatusValue GetStatusLong()
        {

            if (0 == dllfunction) { return StatusValue.STOPPED; }

            int value = CallWindowProcString(dllfunction, "intreturn", " ", " ", " ");
            if (0 == value)
            {
                return StatusValue.STOPPED;
            }
            if (1000 == value)
            {
                if (Flagdeopen > 0)
                {
                    return StatusValue.STOPPED;
                }
                return StatusValue.playing;
            }
            if (1001 == value)
            {
                return StatusValue.PAUSED;
            }
            return StatusValue.STOPPED;
        }
        /// <summary>
        /// The enum values 0, 1 and 2 are the control's own, not the engine's status codes.
        /// </summary>
        public enum StatusValue
        {
            STOPPED = 0 ,
            playing = 1,
            PAUSED = 2
        }
        /// <summary>
        /// Uses the same command as the Progress event in timer2, in seconds; GetTimeMilliseconds
        /// uses the milliseconds form.
        /// </summary>
        public int GetTime {
            get {
                if (0 == dllfunction) { return 0; }

                int value;
                do
                {
                    value = CallWindowProcString(dllfunction, "gettimes", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);

                return value;
            }
        }

        public int GetTimeMilliseconds {
            get {
                if (0 == dllfunction) { return 0; }

                int value;
                do
                {
                    value = CallWindowProcString(dllfunction, "gettime", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);

                return value;
            }
        }
        /// <summary>
        /// Like GetLengthString, this reads only the first buffer and cuts it to 8 characters.
        /// </summary>
        public string GetTimeString {
            get {
                if (0 == dllfunction) { return ""; }

                int value;
                StringBuilder rettime;
                StringBuilder rethours;
                StringBuilder retminutes;
                do
                {
                    rettime = new StringBuilder(300);
                    rethours = new StringBuilder(300);
                    retminutes = new StringBuilder(300);
                    value = CallWindowProcStringBuilder(dllfunction, "gettimestring", rettime, rethours, retminutes);
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);


                string thetime = VB_Left(rettime.ToString(), 8);
                return thetime;
            }
        }

        /// <summary>
        /// Any engine answer above 0 counts as VBR.
        /// </summary>
        public bool GetVBR()
        {
            bool ret = false;
            if (0 == dllfunction) { return false; }

            int val;
            do
            {
                val = CallWindowProcString(dllfunction, "isvbr", " ", " ", " ");
                if (-1 != val) { break; }
                Application.DoEvents();
            } while (-1 == val);

            if (val > 0)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Two steps whose order matters. The first call selects the device index, and the second
        /// reads that device's name into the buffer.
        /// </summary>
        public string GetWaveOutDevicesName(int DevNum)
        { if (0 == dllfunction) { return ""; }
            CallWindowProcint(dllfunction, "getnamedevice1", DevNum, 0, 0);

            StringBuilder buffer = new StringBuilder(300);
            StringBuilder a = new StringBuilder(300);
            StringBuilder b = new StringBuilder(300);
            CallWindowProcStringBuilder(dllfunction, "getnamedevice2", buffer, a, b);
            return buffer.ToString();
        }
        public void Goto_ValvaTia()
        {
            
            ShellExecute(0, "open", "http://valvatia.example", "", @"C:\", 0);
        }
        public void InternalVolume(int Value)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "internalvolume", Value, 0, 0);
        }
        /// <summary>
        /// IsPathFile and IsPathFolder both treat any answer above 0 as true.
        /// </summary>
        public bool IsPathFile(string Filename)
        {
            bool ret = false;
            if (0 == dllfunction) { return false; }

            int val = CallWindowProcString(dllfunction, "ispathfile", Filename, "", "");
            if (val > 0)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;

        }
        public bool IsPathFolder(string Filename)
        {
            bool ret = false;
            if (0 == dllfunction) { return false; }

            int val = CallWindowProcString(dllfunction, "ispathfolder", Filename, "", "");
            if (val > 0)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }
        /// <summary>
        /// Any answer above 0 means normalization is active.
        /// </summary>
        public bool IsUsingNormalization()
        {
            bool ret = false;
            if (0 == dllfunction) { return false; }

            int val = CallWindowProcint(dllfunction, "usingnormalization", 0, 0, 0);
            if (val > 0)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Write-only switch read by OpenFile and PlayFile. When true, they send "loop" before
        /// "open", so a change takes effect only at the next open.
        /// </summary>
        private bool Intloop = false;
        public bool LoopPlayback
        {
            set
            {
                Intloop = value;
            }
        }
        /// <summary>
        /// Rate, pitch and tempo are sent before the on/off switch, so the values are already in
        /// place when the effect turns on; they are sent on disable too.
        /// </summary>
        public void NewPitchControl(bool eenable, int Pitch, int Tempo, int Rate)
        {
            if (0 == dllfunction) { return; }


            CallWindowProcint(dllfunction, "pitchcontrol2rate", Rate, 0, 0);
            CallWindowProcint(dllfunction, "pitchcontrol2pitch", Pitch, 0, 0);
            CallWindowProcint(dllfunction, "pitchcontrol2tempo", Tempo, 0, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "pitchcontrol2", 1, 0, 0);
            }
            else
            {
                CallWindowProcint(dllfunction, "pitchcontrol2", 0, 0, 0);
            }
        }
        /// <summary>
        /// Off-then-on pattern, with Value sent both times.
        /// </summary>
        public void NoiseFilter(bool eenable, int Value)
        {
            if (0 == dllfunction) { return; }

            CallWindowProcint(dllfunction, "noise", 0, Value, 0);
            if (eenable)
            {
                CallWindowProcint(dllfunction, "noise", 1, Value, 0);
            }
        }
        /// <summary>
        /// Returns the text from the first buffer; timer2 folds it into the media settings
        /// snapshot.
        /// </summary>
        public string NormalizationFactor()
        {
            if (0 == dllfunction) { return ""; }
            StringBuilder b = new StringBuilder(300);
            StringBuilder c = new StringBuilder(300);
            StringBuilder d = new StringBuilder(300);
            CallWindowProcStringBuilder(dllfunction, "normalizationdata", b, c, d);

            return b.ToString();
        }
        public event ProgressMillisecondsEventHandler ProgressMilliseconds;
        public event ProgressEventHandler Progress;
        public event DebugInformationEventHandler DebugInformation;
        public event PlayBackPositionEventHandler PlayBackPosition;
        /// <summary>
        /// Only the exact empty string counts as empty. A null path gives false, and so does
        /// whitespace such as "  ".
        /// </summary>
        bool CheckForEmpty(string Inputfile)
        {
            bool ret = false;
            if ("" == Inputfile)
            {
                ret = true;
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Raised with null in place of EventArgs, both at the end of playback and for an empty
        /// path.
        /// </summary>
        public event FinishedEventHandler Finished;
        /// <summary>
        /// Loads a file without playing it. The "playbackflag" is 0 and Flagdeopen is 1, so status
        /// reads "stop". The openfilealready flag rejects a re-entrant call with error 99.
        /// Re-entry is possible because event handlers and DoEvents may run during the open.
        /// </summary>
        public void OpenFile(string Inputfile)
        {
            if (0 == dllfunction) { return; }
            // Sends the check value to the engine even when the call is then rejected as
            // re-entrant.
            checkpassed();
            if (openfilealready == 1)
            {
                PrintError(99);
                return;
            }
            openfilealready = 1;
            // Set before the cancel and the open, so any Status event that timer1 raises for this
            // file reports "stop" rather than "play".
            Flagdeopen = 1;


            // Progress and position listeners are reset to zero before the old file is cancelled.
            if (DebugInformation != null)
            {
                this.DebugInformation(this, new DebugInformationEventArgs("--------Openning -> " + Inputfile + " <--------"));
            }
            if (Progress != null)
            {
                this.Progress(this, new ProgressEventArgs(0, "00:00:00"));
            }
            if (ProgressMilliseconds != null)
            {
                
                this.ProgressMilliseconds(this, new ProgressMillisecondsEventArgs(0, "00:00:00"));
            }
            if (PlayBackPosition != null)
            {
                
                PlayBackPositionEventArgs b = new PlayBackPositionEventArgs(0);
                this.PlayBackPosition(this, b);
            }
            if (0 == dllfunction) { return; }
            // Stops the timers and any current playback; the timers that the open path needs are
            // restarted further down.
            CancelPlayback();
            // Resets any three-second seek delay left on timer4.
            timer4.Interval = 1000;
            // For an empty path, listeners get a zeroed spectrum, a Finished event and error 3,
            // and the guard is released before the early return.
            if (CheckForEmpty(Inputfile))
            {

                if (SpectrumAnalyzer != null)
                {
                    SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                    myspectrumevent.f1000 = 0;
                    myspectrumevent.f12000 = 0;
                    myspectrumevent.f14000 = 0;
                    myspectrumevent.f16000 = 0;
                    myspectrumevent.f170 = 0;
                    myspectrumevent.f3000 = 0;
                    myspectrumevent.f310 = 0;
                    myspectrumevent.f60 = 0;
                    myspectrumevent.f600 = 0;
                    myspectrumevent.f6000 = 0;
                    myspectrumevent.peak = 0;
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }

                // Sends the engine the same mode 3 notice that timer1 sends at the end of
                // playback.
                CallWindowProcint(dllfunction, "sendfinishedevent", 3, 0, 0);
                if (Finished != null)
                {
                    this.Finished(this, null);
                }
                PrintError(3);
                openfilealready = 0;
                return;
            }

            // The loop command must come before "open" to apply to this file.
            if (Intloop)
            {
                CallWindowProcString(dllfunction, "loop", " ", " ", " ");
            }
            // playbackflag 0 is what separates open-only from play; PlayFile sends 1 here.
            CallWindowProcint(dllfunction, "playbackflag", 0, 0, 0);
            CallWindowProcString(dllfunction, "open", Inputfile, " ", " ");
            // Only timers 1 to 3 start. timer4 stays off, so PlayBackPosition events wait until
            // play, resume or a seek enables it.
            timer1.Enabled = true;
            timer2.Enabled = true;
            timer3.Enabled = true;
            // The guard covers only the synchronous part; it is released as soon as the open
            // command is sent.
            openfilealready = 0;


        }
        /// <summary>
        /// No Status event is raised here; timer1 sees the change to 1001 on its next tick and
        /// raises "paused".
        /// </summary>
        public void PausePlayback() {
            if (0 == dllfunction) { return; }
            CallWindowProcString(dllfunction, "pause", " ", " ", " ");
        }
        /// <summary>
        /// The Control value is sent with both the enable and the disable command.
        /// </summary>
        public void PitchControl(bool eenable, int Control) {
            if (0 == dllfunction) { return; }
            if (eenable) {
                CallWindowProcint(dllfunction, "pitchcontrol", 1, Control, 0);
            }
            else {
                CallWindowProcint(dllfunction, "pitchcontrol", 0, Control, 0);
            }
        }

        /// <summary>
        /// Same retry loop as the other getters; returns 0 without an engine.
        /// </summary>
        public int PlayBackPositionProperty { 
          
            get {
                int val;
                do
                {
                    if (0 == dllfunction) { return 0; }

                    val = CallWindowProcint(dllfunction, "getplaybackposition", 0, 0, 0);
                    if (-1 != val) { break; }
                    Application.DoEvents();
                } while (-1 == val);
                return val;
            }
            
        }
        /// <summary>
        /// Follows OpenFile's steps with these differences. Flagdeopen is cleared, Status "play" is
        /// raised before the engine opens the file, playbackflag 1 is sent, and timer4 starts. When
        /// Wait is true, the method blocks in a message-pumping loop until FinishExecution goes
        /// false.
        /// </summary>
        public void PlayFile(string Inputfile, bool Wait)
        {
            if (0 == dllfunction) { return; }
            checkpassed();
            if (playfilealready == 1)
            {

                PrintError(99);
                return;
            }
            playfilealready = 1;

            // Cleared so that an engine status of 1000 reads as "play".
            Flagdeopen = 0;
            if (Progress != null)
            {
                this.Progress(this, new ProgressEventArgs(0, "00:00:00"));
            }
            if (ProgressMilliseconds != null)
            {
                this.ProgressMilliseconds(this, new ProgressMillisecondsEventArgs(0, "00:00:00"));
            }
            if (PlayBackPosition != null)
            {
                PlayBackPositionEventArgs b = new PlayBackPositionEventArgs(0);
                this.PlayBackPosition(this, b);
            }
            // Records the requested path before the empty check, so it is stored even when it is
            // empty.
            SaveFile = Inputfile;
            CancelPlayback();
            if (CheckForEmpty(Inputfile))
            {

                if (SpectrumAnalyzer != null)
                {
                    SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                    myspectrumevent.f1000 = 0;
                    myspectrumevent.f12000 = 0;
                    myspectrumevent.f14000 = 0;
                    myspectrumevent.f16000 = 0;
                    myspectrumevent.f170 = 0;
                    myspectrumevent.f3000 = 0;
                    myspectrumevent.f310 = 0;
                    myspectrumevent.f60 = 0;
                    myspectrumevent.f600 = 0;
                    myspectrumevent.f6000 = 0;
                    myspectrumevent.peak = 0;
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }

                CallWindowProcint(dllfunction, "sendfinishedevent", 3, 0, 0);
                if (Finished != null)
                {
                    this.Finished(this, null);
                }
                PrintError(3);
                playfilealready = 0;
                return;
            }
            // Set before the open, so the wait loop below has a flag to watch; timer1 or
            // CancelPlayback clears it.
            FinishExecution = true;

            // The "play" event goes out before the engine is told to open, so a listener sees it
            // even if the open later fails.
            if (Status != null)
            {
                StatusEvent e = new StatusEvent();
                e.StatusValue = "play";
                this.Status(this, e);
           }

            if (Intloop)
            {
                CallWindowProcString(dllfunction, "loop", " ", " ", " ");
            }
            // 1 starts playback as soon as the file opens, unlike OpenFile's 0.
            CallWindowProcint(dllfunction, "playbackflag", 1, 0, 0);
            CallWindowProcString(dllfunction, "open", Inputfile, "", "");

            if (DebugInformation != null)
            {
                this.DebugInformation(this, new DebugInformationEventArgs("--------Playing -> " + Inputfile + " <--------"));
            }

            timer1.Enabled = true;
            timer2.Enabled = true;
            timer4.Interval = 1000;
            // Switching timer4 off and on restarts its one-second countdown from now, instead of
            // letting an earlier countdown finish.
            timer4.Enabled = false;
            timer4.Enabled = true;
            timer3.Enabled = true;
            // Returns at once when Wait is false. Otherwise it sleeps 50 milliseconds between
            // message pumps, so the timers keep ticking, until the end of playback or a cancel
            // clears FinishExecution.
            do
            {
                if (!Wait) { break; }
                if (!FinishExecution) { break; }
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();
                

            } while (1 == 1);
            // Released only after any wait, so the guard covers the whole blocking call.
            playfilealready = 0;
        }
        /// <summary>
        /// Passes the size limit to the engine as a single integer.
        /// </summary>
        public void PlayFromMemoryFileSizeLimit(int Filesize) {
            if (0 == dllfunction) { return; }

            CallWindowProcint(dllfunction, "playfilesizelimit", Filesize, 0, 0);
        }
        public void PreamplifierValue(int Value) {
            if (0 == dllfunction) { return; }

            CallWindowProcint(dllfunction, "enablepreampset", Value, 0, 0);
        }
        public int Read_ID3_v1_tag() { return 0; }
        /// <summary>
        /// "getid3v1" reads the tag. An answer of 0 means the fields can then be fetched one by
        /// one; any other answer is returned as is, and the ref parameters are left unchanged.
        /// </summary>
        public int Read_ID3_v1_tag(string Filename, ref int Track, ref string title, ref string Artist, ref string Album, ref string Year, ref int Genre, ref string Comment) {
            int ret = 0;
            if (0 == dllfunction) { return 0; }
            int value = 0;


            value = CallWindowProcString(dllfunction, "getid3v1", Filename, "", "");

            if (0 == value) {
                StringBuilder v1Title = new StringBuilder(300);
                // b and c are scratch buffers shared by every text field call; only the first
                // buffer of each call is read.
                StringBuilder b = new StringBuilder(300);
                StringBuilder c = new StringBuilder(300);

                CallWindowProcStringBuilder(dllfunction, "v1Title", v1Title, b, c);
                title = v1Title.ToString();

                StringBuilder v1Artist = new StringBuilder(300);
                CallWindowProcStringBuilder(dllfunction, "v1Artist", v1Artist, b, c);
                Artist = v1Artist.ToString();

                StringBuilder v1Album = new StringBuilder(300);
                CallWindowProcStringBuilder(dllfunction, "v1Album", v1Album, b, c);
                Album = v1Album.ToString();

                StringBuilder v1Year = new StringBuilder(300);
                CallWindowProcStringBuilder(dllfunction, "v1Year", v1Year, b, c);
                Year = v1Year.ToString();

                StringBuilder v1Comment = new StringBuilder(300);
                CallWindowProcStringBuilder(dllfunction, "v1Comment", v1Comment, b, c);
                Comment = v1Comment.ToString();



                // Track and genre come back as the integer results of their calls, not through
                // buffers.
                Track = CallWindowProcint(dllfunction, "v1Track", 0, 0, 0);
                Genre = CallWindowProcint(dllfunction, "v1Genre", 0, 0, 0);

                ret = 0;

            }
            else {
                // Returns the engine's nonzero code untouched.
                ret = value;
            }
            return ret;
        }
        /// <summary>
        /// Same steps as PlayFile(string, bool) with Wait fixed at false, so the waiting loop exits
        /// on its first pass.
        /// </summary>
        public void PlayFile(string Inputfile)
        {
            bool Wait = false;
            if (0 == dllfunction) { return;}
            checkpassed();
            if (playfilealready == 1)
            {

                PrintError(99);
                return;
            }
            playfilealready = 1;

            Flagdeopen = 0;
            if (Progress != null)
            {
                this.Progress(this, new ProgressEventArgs(0, "00:00:00"));
            }
            if (ProgressMilliseconds != null)
            {
                this.ProgressMilliseconds(this, new ProgressMillisecondsEventArgs(0, "00:00:00"));
            }
            if (PlayBackPosition != null)
            {
                PlayBackPositionEventArgs b = new PlayBackPositionEventArgs(0);
                this.PlayBackPosition(this, b);
            }
            SaveFile = Inputfile;
            CancelPlayback();
            if (CheckForEmpty(Inputfile))
            {

                if (SpectrumAnalyzer != null)
                {
                    SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                    myspectrumevent.f1000 = 0;
                    myspectrumevent.f12000 = 0;
                    myspectrumevent.f14000 = 0;
                    myspectrumevent.f16000 = 0;
                    myspectrumevent.f170 = 0;
                    myspectrumevent.f3000 = 0;
                    myspectrumevent.f310 = 0;
                    myspectrumevent.f60 = 0;
                    myspectrumevent.f600 = 0;
                    myspectrumevent.f6000 = 0;
                    myspectrumevent.peak = 0;
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }

                CallWindowProcint(dllfunction, "sendfinishedevent", 3, 0, 0);
                if (Finished != null)
                {
                    this.Finished(this, null);
                }
                PrintError(3);
                playfilealready = 0;
                return;
            }
            FinishExecution = true;

            if (Status != null)
            {
                StatusEvent e = new StatusEvent();
                e.StatusValue = "play";
                this.Status(this, e);
            }

            if (Intloop)
            {
                CallWindowProcString(dllfunction, "loop", " ", " ", " ");
            }
            CallWindowProcint(dllfunction, "playbackflag", 1, 0, 0);
            CallWindowProcString(dllfunction, "open", Inputfile, "", "");

            if (DebugInformation != null)
            {
                this.DebugInformation(this, new DebugInformationEventArgs("--------Playing -> " + Inputfile + " <--------"));
            }

            timer1.Enabled = true;
            timer2.Enabled = true;
            timer4.Interval = 1000;
            timer4.Enabled = false;
            timer4.Enabled = true;
            timer3.Enabled = true;
            do
            {
                if (!Wait) { break; }
                if (!FinishExecution) { break; }
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
                Application.DoEvents();


            } while (1 == 1);
            playfilealready = 0;
        }
        public int Read_ID3_v2_tag() { return 0; }
        /// <summary>
        /// "getid3v2" reads the tag. On success, each field is fetched in two calls: one asks for
        /// its size, and the other copies it into a buffer sized to that plus 10.
        /// </summary>
        public int Read_ID3_v2_tag(string Filename,  ref string Track, ref string title, ref string Artist, ref string Album, ref string Year, ref string Genre, ref string Comment, ref string EncodedBy, ref string URL, ref string Copyright, ref string OriginalArtist, ref string Composer) {
            int ret = 0;
            if (0 == dllfunction) { return 0; }
            int value = 0;
            int thesize;
          

            value = CallWindowProcString(dllfunction, "getid3v2", Filename, "", "");
            if (0 == value) {
                StringBuilder retvalue = new StringBuilder(300);
                StringBuilder b = new StringBuilder(300);
                // For example, a size of 20 gives a 30-character buffer, leaving room for the
                // terminator.
                thesize = CallWindowProcint(dllfunction, "v2Composersize", 0, 0, 0);
                StringBuilder thedata = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Composer", thedata, retvalue, b);
                Composer = thedata.ToString();

                thesize = CallWindowProcint(dllfunction, "v2OriginalArtistsize", 0, 0, 0);
                StringBuilder thedata2 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2OriginalArtist", thedata2, retvalue, b);
                OriginalArtist = thedata2.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Copyrightsize", 0, 0, 0);
                StringBuilder thedata3 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Copyright", thedata3, retvalue, b);
                Copyright = thedata3.ToString();

                thesize = CallWindowProcint(dllfunction, "v2URLsize", 0, 0, 0);
                StringBuilder thedata4 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2URL", thedata4, retvalue, b);
                URL = thedata4.ToString();

                thesize = CallWindowProcint(dllfunction, "v2EncodedBysize", 0, 0, 0);
                StringBuilder thedata5 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2EncodedBy", thedata5, retvalue, b);
                EncodedBy = thedata5.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Commentsize", 0, 0, 0);
                StringBuilder thedata6 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Comment", thedata6, retvalue, b);
                Comment = thedata6.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Genresize", 0, 0, 0);
                StringBuilder thedata7 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Genre", thedata7, retvalue, b);
                Genre = thedata7.ToString();

           



                thesize = CallWindowProcint(dllfunction, "v2Yearsize", 0, 0, 0);
                StringBuilder thedata8 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Year", thedata8, retvalue, b);
                Year = thedata8.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Albumsize", 0, 0, 0);
                StringBuilder thedata9 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Album", thedata9, retvalue, b);
                Album = thedata9.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Artistsize", 0, 0, 0);
                StringBuilder thedata10 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Artist", thedata10, retvalue, b);
                Artist = thedata10.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Titlesize", 0, 0, 0);
                StringBuilder thedata11 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Title", thedata11, retvalue, b);
                title = thedata11.ToString();

                thesize = CallWindowProcint(dllfunction, "v2Tracksize", 0, 0, 0);
                StringBuilder thedata12 = new StringBuilder(thesize + 10);
                thesize = CallWindowProcStringBuilder(dllfunction, "v2Track", thedata12, retvalue, b);
                Track= thedata12.ToString();

                



                ret = 0;

            }
            else {
                ret = value;
            }

            // Runs on both the success and the failure path, so the engine's tag state is cleared
            // after every read.
            thesize = CallWindowProcint(dllfunction, "v2cleanup", 0, 0, 0);
            return ret;
        }      
        /// <summary>
        /// "sendfinishedevent" takes a mode: 2 with a window handle when enabling and 1 when
        /// disabling. The finish and empty-path branches send 3.
        /// </summary>
        public void RegisterFinishedEventMessage(bool eenable, int WindowHandle)
        {
            if (0 == dllfunction) { return; }

            if (eenable)
            {
                CallWindowProcint(dllfunction, "sendfinishedevent", 2, WindowHandle, 0);
            }
            else
            {

                CallWindowProcint(dllfunction, "sendfinishedevent", 1, 0, 0);
                
            }


        }
        /// <summary>
        /// Returns the engine's answer unchanged.
        /// </summary>
        public int Remove_ID3V1_tag(string Filename) {
            if (0 == dllfunction) { return 0; }
            return CallWindowProcString(dllfunction, "removeid3v1", Filename, "", "");
        }

        /// <summary>
        /// Prepares the temp subfolder the same way createdll does, but without touching the
        /// counters. It returns the path with its trailing backslash.
        /// </summary>
        string createtempfolder() {
            string thefilename = "";
            StringBuilder sb = new StringBuilder(300);
            GetTempPath(300, sb);



            thefilename = sb.ToString();

            thefilename += "ValvaTia\\";
            string newfolder = thefilename;
            try {
                removelastchar(ref newfolder, '\\');
                File.SetAttributes(newfolder, FileAttributes.Archive);
                File.Delete(newfolder);
            }
            catch { }

            try {
                Directory.CreateDirectory(thefilename);
            }
            catch { }

            return thefilename;
        }
        /// <summary>
        /// The engine is given the temp folder before the removal, and ID3v2 writing follows the
        /// same order.
        /// </summary>
        public int Remove_ID3V2_tag(string Filename) {
            if (0 == dllfunction) { return 0; }
            
            string thefilename = createtempfolder();
            
            CallWindowProcString(dllfunction, "definetempfolder", thefilename, "", "");
           return CallWindowProcString(dllfunction, "remove_id3v2_tag", Filename, "", "");
        }
        /// <summary>
        /// Reads the single queued name and clears it by saving "". For example, after
        /// AddToQueue("a.mp3"), the first call returns "a.mp3" and the next returns "".
        /// </summary>
        public string RemoveFromQueue() {
            string ret = "";
            ret = Getsettings("queue", "");
            if (ret.Length > 0) {
                AddToQueue("");
            }
            return ret;

        }
        public void ResetPlaylist()
        {
            if (0 == dllfunction) { return; }
           
            CallWindowProcint(dllfunction, "resetplaylist", 0, 0, 0);
        }
        /// <summary>
        /// Clears the open-only flag even when no engine is loaded.
        /// </summary>
        public void ResumePlayback()
        {

            Flagdeopen = 0;

            if (0 == dllfunction) { return; }
            int ret = CallWindowProcString(dllfunction, "resume", " ", " ", " ");

            // timer4 restarts only when the engine reports play or paused after the resume.
            if (GetStatus() == "play" || GetStatus() == "paused") {
                timer4.Enabled = true;
            }

            // If the engine already reported 1000 while the file was only opened, timer1 sees no
            // change in value. This explicit event is therefore what switches listeners from
            // "stop" to "play".
            ret = CallWindowProcString(dllfunction, "intreturn", " ", " ", " ");
            if (ret == 1000){
                
                if (Status != null) {
                    StatusEvent e = new StatusEvent();
                    e.StatusValue = "play";
                    this.Status(this, e);
                }           
            }
        }
        /// <summary>
        /// The flag travels as the text "yes" or "no" in the second slot.
        /// </summary>
        public void SaveStreamingFile(bool eenable, string Path)
        {
            if (0 == dllfunction) { return; }
            if (eenable)
            {
                CallWindowProcString(dllfunction, "savestreaming", Path, "yes", "");
            }
            else
            {
                CallWindowProcString(dllfunction, "savestreaming", Path, "no", "");
            }
        }
        /// <summary>
        /// Shows the save dialog modally. FileName is cleared first, so a cancelled dialog returns
        /// "".
        /// </summary>
        public string SaveToFile(string Filename, string title, string Filter, string InitDir, int Owner, bool overWrite)
        {
            save1.FileName = "";
            save1.Title = title;
            save1.Filter = Filter;
            save1.InitialDirectory = InitDir;
            save1.OverwritePrompt = overWrite;
            save1.ShowDialog();

            return save1.FileName;

        }
        public void SeekBasedOnSeconds(double NewValue)
        {
            timer4.Enabled = false;
            timer4.Interval = 3000;
            // Seconds become milliseconds. Convert.ToInt32 rounds to the nearest integer, so
            // 12.3456 becomes 12345.6 and is sent as 12346, and values too large for an int throw.
            NewValue *= 1000;
            if (0 == dllfunction) { return; }
            int seekvalue = System.Convert.ToInt32(NewValue);
            // Sets the seek mode before the target is sent; SeekTo sends only the target.
            CallWindowProcint(dllfunction, "seekbasedponsecond", 0, 0, 0);
            CallWindowProcint(dllfunction, "seekto", seekvalue, 0, 0);
            timer4.Enabled = true;
        }
        /// <summary>
        /// Converts seconds to milliseconds and sends "seekto" with no mode call first. timer4 is
        /// held for three seconds here too.
        /// </summary>
        public void SeekTo(double NewValue)
        {
            timer4.Enabled = false;
            timer4.Interval = 3000;
            NewValue *= 1000.0;
            if (0 == dllfunction) { return; }
         
            int seekvalue = System.Convert.ToInt32(NewValue);
            CallWindowProcint(dllfunction, "seekto", seekvalue, 0, 0);
            timer4.Enabled = true;
        }
        /// <summary>
        /// Shows the open dialog modally. The dialog starts from Filename, so a cancelled dialog
        /// returns that same name.
        /// </summary>
        public string SelectFile(string Filename, string title, string Filter, string InitDir, int Owner)
        {
            open1.FileName = Filename;
            open1.Title = title;
            open1.Filter = Filter;
            open1.InitialDirectory = InitDir;
            
            open1.ShowDialog();

            return open1.FileName;
        }
        public void SetFilePlayingPlaylist(int Index)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "setfileplayingplaylist", Index, 0, 0);
        }
        public void SetPriority() { }
        /// <summary>
        /// Lower-cases the value and writes it back through ref, so the caller's string changes
        /// too. "idle", "normal" and "high" become 0, 1 and 2; anything else raises error 46.
        /// Validation runs before the engine check, so error 46 is raised even without an engine.
        /// </summary>
        public void SetPriority(ref string NewValue){
            int thepriority;
            NewValue = NewValue.ToLower();
            if (NewValue != "idle" && NewValue != "normal" && NewValue != "high")
            {
                PrintError(46);
                return;
            }

            if (NewValue == "idle")
            {
                thepriority = 0;
            }
            else if (NewValue == "normal")
            {
                thepriority = 1;
            }
            else if (NewValue == "high")
            {
                thepriority = 2;
            }
            else
            {
                PrintError(46);
                return;
            }
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "priority", thepriority, 0, 0);

        }
        public void SetStreamingBuffer(int NewValue)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "setbufferstreaming", NewValue, 0, 0);
        }
        public void SetVolumeGain() { }
        /// <summary>
        /// The value is passed by reference but only read.
        /// </summary>
        public void SetVolumeGain(ref int NewValue) {

            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "setvolume", NewValue, 0, 0);
        }
        public void SetWaveOutDevice(int NewValue)
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "setwaveoutdevice", NewValue, 0, 0);
        }
        /// <summary>
        /// The path is copied into the buffer and the engine rewrites that same buffer, so the
        /// result is read from the buffer that was passed in.
        /// </summary>
        public string StripPath(string Path) {
            if (0 == dllfunction) { return ""; }
            StringBuilder buffer = new StringBuilder(300);
            
            buffer.Append(Path);
            StringBuilder a = new StringBuilder(300);
            StringBuilder b = new StringBuilder(300);
            CallWindowProcStringBuilder(dllfunction, "strippath", buffer, a, b);

            return buffer.ToString();
        }
        /// <summary>
        /// Same extra null on the password as EncryptFile; the flag travels as "yes" or "no".
        /// </summary>
        public void UseEncryption(bool eenable, string Password)
        {
            if (0 == dllfunction) { return; }
            Password += "\0";

            if (eenable)
            {
                CallWindowProcString(dllfunction, "useencryption", Password, "yes", "");
            }
            else
            {
                CallWindowProcString(dllfunction, "useencryption", Password, "no", "");
            }
        }
        public void UseOldFileBufferMode()
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "usesoldmode", 0, 0, 0);
        }
        public void UseSmartFileBufferMode()
        {
            if (0 == dllfunction) { return; }
            CallWindowProcint(dllfunction, "usesmartmode", 0, 0, 0);
        }
        /// <summary>
        /// Each field is staged with its own command, and "setid3v1" then writes them all to the
        /// file. The result of that last call is returned in both branches.
        /// </summary>
        public int Write_ID3_v1_tag(string Filename, int Track, string title, string Artist, string Album, string Year, int Genre, string Comment) {
            int ret = 0;
            if (0 == dllfunction) { return 0; }
            int value;
            CallWindowProcString(dllfunction, "wv1Title", title, "", "");
            CallWindowProcString(dllfunction, "wv1Artist", Artist, "", "");
            CallWindowProcString(dllfunction, "wv1Album", Album, "", "");
            CallWindowProcString(dllfunction, "wv1Year", Year, "", "");
            CallWindowProcint(dllfunction, "wv1Track", Track, 0, 0);
            CallWindowProcString(dllfunction, "wv1Comment", Comment, "", "");
            CallWindowProcint(dllfunction, "wv1Genre", Genre, 0, 0);



            value = CallWindowProcString(dllfunction, "setid3v1", Filename, "", "");

            if (0 == value) {


                ret = 0;

            }
            else {
                ret = value;
            }
            return ret;
        }

        /// <summary>
        /// Clears the engine's tag state before staging, so leftovers from an earlier read cannot
        /// reach the file, and clears it again after the write. As with removal, the temp folder is
        /// defined first.
        /// </summary>
        public int Write_ID3_v2_tag(string Filename, string Track, string title, string Artist, string Album, string Year, string Genre, string Comment, string EncodedBy, string URL, string Copyright, string OriginalArtist, string Composer) {
            int ret = 0 ;
             if (0 == dllfunction) { return 0; }
             string thefilename = createtempfolder();
            
            CallWindowProcString(dllfunction, "definetempfolder", thefilename, "", "");
             CallWindowProcint(dllfunction, "v2cleanup", 0, 0, 0);
            
            CallWindowProcString(dllfunction, "wv2Composer", Composer, "", "");
            CallWindowProcString(dllfunction, "wv2OriginalArtist", OriginalArtist, "", "");
            CallWindowProcString(dllfunction, "wv2Copyright", Copyright, "", "");
            CallWindowProcString(dllfunction, "wv2URL", URL, "", "");
            CallWindowProcString(dllfunction, "wv2EncodedBy", EncodedBy, "", "");            
            CallWindowProcString(dllfunction, "wv2Comment", Comment, "", "");            
            CallWindowProcString(dllfunction, "wv2Genre", Genre, "", "");

            CallWindowProcString(dllfunction, "wv2Year", Year, "", "");
            CallWindowProcString(dllfunction, "wv2Album", Album, "", "");
            CallWindowProcString(dllfunction, "wv2Artist", Artist, "", "");
            CallWindowProcString(dllfunction, "wv2Title", title, "", "");

            CallWindowProcString(dllfunction, "wv2Track", Track, "", "");
            ret = CallWindowProcString(dllfunction, "setid3v2", Filename, "", ""); 
            CallWindowProcint(dllfunction, "v2cleanup", 0, 0, 0);
            return ret; }
        public event PeakLevelEventHandler PeakLevel;
        public event SpectrumAnalyzerEventHandler SpectrumAnalyzer;
        public event StatusEventHandler Status;
        public event ErrorCodeEventHandler ErrorCode;
        public event BufferizingEventHandler Bufferizing;

        /// <summary>
        /// Runs every 500 milliseconds while playing. Each tick reads the engine status, reports
        /// buffering, raises Status on a change, and drains the debug messages. When the status
        /// falls below 999, it also runs the end-of-playback steps.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            if (0 == dllfunction) { return; }

            int value;
            value = CallWindowProcString(dllfunction, "intreturn", " ", " ", " ");


            int statusx;
            // Buffer states 1 and 2 are each raised as a Bufferizing event; any other value raises
            // nothing.
            statusx = CallWindowProcint(dllfunction, "bufferstatus", 0, 0, 0);
            if (1 == statusx)
            {
                if (Bufferizing != null)
                {
                    BufferizingEventArgs tmpstatus = new BufferizingEventArgs(1);
                    this.Bufferizing(this, tmpstatus);
                }

            }
            if (2 == statusx)
            {
                if (Bufferizing != null)
                {
                    BufferizingEventArgs tmpstatus = new BufferizingEventArgs(2);
                    this.Bufferizing(this, tmpstatus);
                }

            }


            // Events fire only on a change. For example, a move from 1000 to 1001 raises one
            // "paused" event, and later ticks at 1001 raise nothing.
            if (oldstatusvalue != value)
            {
                if (1000 == value)
                {
                    // Open-only files report "stop" even though the engine status is 1000.
                    if (Flagdeopen > 0)
                    {
                        if (Status != null)
                        {
                            StatusEvent b = new StatusEvent();
                            b.StatusValue = "stop";
                            this.Status(this, b);
                        }
                    }
                    else
                    {
                        if (Status != null)
                        {
                                                     
                            StatusEvent b = new StatusEvent();
                            b.StatusValue = "play";
                            this.Status(this, b);
                        }
                    }
                }
                if (1001 == value)
                {
                    if (Status != null)
                    {
                        StatusEvent b = new StatusEvent();
                        b.StatusValue = "paused";
                        this.Status(this, b);
                    }
                }

                // Anything below 1000 counts as stopped here, while the end branch below needs a
                // value below 999.
                if (value < 1000)
                {
                    if (Status != null)
                    {
                        StatusEvent b = new StatusEvent();
                        b.StatusValue = "stop";
                        this.Status(this, b);
                    }
                }
            }
            int debugvalue;
            // Fetches and raises every pending debug message on each tick, stopping when the
            // engine reports none left.
            do
            {
                debugvalue = CallWindowProcint(dllfunction, "getdebugvalue", 0, 0, 0);
                if (debugvalue > 0)
                {
                    StringBuilder buffer = new StringBuilder(300);
                    StringBuilder a = new StringBuilder(300);
                    StringBuilder b = new StringBuilder(300);
                    CallWindowProcStringBuilder(dllfunction, "getdebugvaluestring", buffer, a, b);
                    if (DebugInformation != null)
                    {
                        this.DebugInformation(this, new DebugInformationEventArgs(buffer.ToString()));
                    }
                  
                }
            } while (debugvalue > 0);
            // End of playback: final progress values, all timers stopped, the engine code
            // translated into an error, meters zeroed, and Finished raised.
            if (value < 999)
            {

                int val;
                int seconds;
                    StringBuilder rettime = new StringBuilder(255);
                    do
                    {
                        // Same seconds-then-string sequence as GetLength and GetLengthString.
                        seconds = CallWindowProcString(dllfunction, "getsecondss", " ", " ", "");
                        if (-1 != seconds) { break; }
                        Application.DoEvents();
                    } while (-1 == seconds);
                    
                        StringBuilder rethours, retminutes;
                            do
                            {
                                rethours = new StringBuilder(300);
                                retminutes = new StringBuilder(300);
                                            val = CallWindowProcStringBuilder(dllfunction, "getsecondsstring", rettime, rethours, retminutes);
                                if (-1 != val) { break; }
                                Application.DoEvents();
                            } while (-1 == val);
                            string thetime = VB_Left(rettime.ToString(), 8);
                    // A final Progress pair is sent only when the status is 0.
                    if (0 == value)
                    {
                        if (Progress != null)
                        {
                            this.Progress(this, new ProgressEventArgs(seconds, thetime));
                        }
                        do {
                            seconds = CallWindowProcString(dllfunction, "getseconds", " ", " ", "");
                                        if (-1 != seconds) { break; }
                                        Application.DoEvents();
                                    } while (-1 == seconds);                        
                                    
                        
                        if (ProgressMilliseconds != null)
                        {
                            // The milliseconds event receives the full time text, not the
                            // 8-character cut.
                            this.ProgressMilliseconds(this, new ProgressMillisecondsEventArgs(seconds, rettime.ToString()));
                        }

                    }
            
                // Clearing the flag releases PlayFile's waiting loop. Stopping timer1 also stops
                // timer2 and timer4, because they re-arm only while timer1 is enabled.
                FinishExecution = false;
                timer1.Enabled = false;
                timer2.Enabled = false;
                timer3.Enabled = false;
                timer4.Enabled = false;
                // Translates the engine's end codes into PrintError codes. For example, engine 10
                // becomes 20, "Cannot open media file", and engine 0 becomes "No error". Codes
                // with an empty case, and any code not listed, raise no ErrorCode event.
                switch (value)
                {
                    case 0:
                        PrintError(0);
                        
                        break;
                    case 10:
                        PrintError(20);
                        break;
                    case 9:
                        PrintError(29);
                        break;
                    case 3:
                        PrintError(23);
                        break;
                    case 4:
                        PrintError(24);
                        break;
                    case 5:
                        PrintError(25);
                        break;
                    case 6:
                        PrintError(26);
                        break;
                    case 7:
                        PrintError(27);
                        break;
                    case 8:
                        PrintError(28);
                        break;
                    case 2:
                        PrintError(22);
                        break;
                    case 20:
                        PrintError(23);
                        break;
                    case 21:
                        PrintError(30);
                        break;
                    case 22:
                        PrintError(47);
                        break;
                    case 24:
                        PrintError(49);
                        break;
                    case 25:
                        PrintError(50);
                        break;
                    case 26:
                        PrintError(51);
                        break;
                    case 300:
                        PrintError(300);
                        break;
                    case 1:
                        break;
                    case 11:
                        break;
                    case 12:
                        break;
                    case 13:
                        break;
                    case 14:
                        break;
                    case 15:
                        break;
                    case 16:
                        break;
                    case 17:
                        break;
                    case 18:
                        break;
                    case 19:
                        break;
                    case 23:
                        break;
                    default:
                        break;

                }
                // At a normal end the position event reports 1000, while open and play reset it to
                // 0.
                if (0 == value)
                {
                    if (PlayBackPosition != null)
                    {
                        PlayBackPositionEventArgs b = new PlayBackPositionEventArgs(1000);
                        this.PlayBackPosition(this, b);
                    }
                }
                // Peak and spectrum listeners receive zeros so that meters fall silent.
                if (PeakLevel != null)
                {
                    PeakLevelEvent peakevent = new PeakLevelEvent();
                    peakevent.LeftChannel = 0;
                    peakevent.RightChannel = 0;
                    this.PeakLevel(this, peakevent);
                }
                if (SpectrumAnalyzer != null)
                {
                    SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                    myspectrumevent.f1000 = 0;
                    myspectrumevent.f12000 = 0;
                    myspectrumevent.f14000 = 0;
                    myspectrumevent.f16000 = 0;
                    myspectrumevent.f170 = 0;
                    myspectrumevent.f3000 = 0;
                    myspectrumevent.f310 = 0;
                    myspectrumevent.f60 = 0;
                    myspectrumevent.f600 = 0;
                    myspectrumevent.f6000 = 0;
                    myspectrumevent.peak = 0;
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }

					value = CallWindowProcint(dllfunction, "sendfinishedevent", 3, 0, 0);
					if (Finished != null)
					{
						this.Finished(this, null);
					}


			}


			oldstatusvalue = value;
        }
        /// <summary>
        /// Collects the media details, then the time values, and raises the related events. The
        /// timer keeps its default interval of 100 milliseconds.
        /// </summary>
        private void timer2_Tick(object sender, EventArgs e)
        {
            if (0 == dllfunction) { return; }

            // Stopped while it works, because the retry loops pump messages and could otherwise
            // let a second tick run inside the first.
            timer2.Enabled = false;
            int value;
            int ret;
            string mediasettings ;
            int rate;
            // Same retry pattern as GetSamplerate, including the check that ends the tick if the
            // engine was unloaded meanwhile.
            do
            {
                if (0 == dllfunction) { return; }

                rate = CallWindowProcString(dllfunction, "samplerate", " ", " ", " ");
                if (-1 != rate) { break; }
                Application.DoEvents();
            } while (-1 == rate);
            int channel;
            do
            {
                channel = CallWindowProcString(dllfunction, "intchannels", " ", " ", " ");
                if (-1 != channel) { break; }
                Application.DoEvents();
            } while (-1 == channel);
            int seek;
            do
            {
                seek = CallWindowProcString(dllfunction, "canseek", " ", " ", " ");
                if (-1 != seek) { break; }
                Application.DoEvents();
            } while (-1 == seek);
            // The remaining details come from the public getters, which retry on their own.
            bool isvbr = GetVBR();
            int bitrate = GetBitrate();
            string mpegversion = GetMpegVersion();
            string mpeglayer = GetMpegLayer();
            string mode = GetMpegMode();
            bool usingnormalization = IsUsingNormalization();
            string normalizationvalue = NormalizationFactor();
            // Joins every detail into one comparison key. For example, 44100 Hz, 2 channels and
            // 128 give "44100,2,128,", and the version, layer, mode, VBR flag and normalization
            // texts follow with no separators.
            mediasettings = rate.ToString() + "," + channel.ToString() + "," + bitrate.ToString() + "," + mpegversion + mpeglayer + mode + isvbr.ToString() + normalizationvalue + usingnormalization.ToString();
            // The first tick always raises the event, because the stored snapshot starts out null.
            if (oldmediasettings != mediasettings)
            {
                if (MediaFileSettings != null) {
                    this.MediaFileSettings(this, new MediaFileSettingsEventArgs(rate, channel, bitrate, mpegversion, mpeglayer, mode, isvbr, usingnormalization, normalizationvalue));
                }
            }
            oldmediasettings = mediasettings;


            // Progress gets the same values that GetTime and GetTimeString read.
            do
            {
                    value = CallWindowProcString(dllfunction, "gettimes", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);
				StringBuilder rettime = new StringBuilder(300);						
				StringBuilder rethours,retminutes,retseconds;
                do
                {
                    rettime = new StringBuilder(300);
                    rethours = new StringBuilder(300);
                    retminutes = new StringBuilder(300);
                    retseconds = new StringBuilder(300);
                    ret = CallWindowProcStringBuilder(dllfunction, "gettimestring", rettime, rethours, retminutes);
                    if (-1 != ret) { break; }
                    Application.DoEvents();
                } while (-1 == ret);
                
                    

					// The text is cut to 8 characters for Progress; ProgressMilliseconds below
					// gets the full text.
					string thetime = VB_Left(rettime.ToString(),8);

					if (Progress != null)
					{
						this.Progress(this, new ProgressEventArgs(value, thetime));
					}

                    do
                    {
					value = CallWindowProcString(dllfunction, "gettime", " ", " ", "");
					if (-1 != value) { break; }
                    Application.DoEvents();
					} while (-1 == value);				
					
				
					if (ProgressMilliseconds != null)
					{
						this.ProgressMilliseconds(this, new ProgressMillisecondsEventArgs(value, rettime.ToString()));
					}

					do
					{
						// TimePosition and TimePositionMilliseconds get the values that
						// GetLengthString, GetLength and GetLengthMilliseconds read.
						ret = CallWindowProcStringBuilder(dllfunction, "getsecondsstring", retseconds, rethours, retminutes);
						if (-1 != ret) { break; }
                        Application.DoEvents();
					} while (-1 == ret);
				
					
					string thetime2 = VB_Left(retseconds.ToString(), 8);

                do {
                    value = CallWindowProcString(dllfunction, "getsecondss", " ", " ", "");
                    if (-1 != value) { break; }
                    Application.DoEvents();
                } while (-1 == value);
				
					if (TimePosition != null)
					{
						this.TimePosition(this, new TimePositionEventArgs(value, thetime2));
					}
				do
				{
					value = CallWindowProcString(dllfunction, "getseconds", " ", " ", "");
					if (-1 != value) { break; }
                    Application.DoEvents();
				} while (-1 == value);
					
				
					if (TimePositionMilliseconds != null)
					{
						this.TimePositionMilliseconds(this, new TimePositionMillisecondsEventArgs(value, thetime2));
					}
				
                // Re-arms only while timer1 runs, so this timer stops together with playback.
                if (timer1.Enabled)
                {
                    timer2.Enabled = true;
                }
                else
                {
                    timer2.Enabled = false;
                }
            
        }

        public event TimePositionEventHandler TimePosition;
        public event TimePositionMillisecondsEventHandler TimePositionMilliseconds;
        public event MediaFileSettingsEventHandler MediaFileSettings;
        string peakvalue;
        string oldpeakvalue;
        /// <summary>
        /// Runs every 50 milliseconds. PeakLevel is raised only when the left/right pair changes.
        /// Spectrum bands are read and raised on every tick while EnabledSpec is true.
        /// </summary>
        private void timer3_Tick(object sender, EventArgs e) {
            if (0 == dllfunction) { return; }

            int left;
            left = CallWindowProcint(dllfunction, "getleftchannel", 0, 0, 0);
            int right;
            right = CallWindowProcint(dllfunction, "getrightchannel", 0, 0, 0);
            
            // The key joins both channels, so a change in either one raises the event; for
            // example, "12,30" to "12,31".
            peakvalue = left.ToString() + "," + right.ToString();
            if (peakvalue != oldpeakvalue)
            {
                if (PeakLevel != null)
                {
                    PeakLevelEvent peakevent = new PeakLevelEvent();
                    peakevent.LeftChannel = left;
                    peakevent.RightChannel = right;
                    this.PeakLevel(this, peakevent);
                }
            }
            oldpeakvalue = left.ToString() + "," + right.ToString();
            // Spectrum events are not deduplicated; each tick sends fresh band values.
            if (EnabledSpec)
            {
                int f60, f170, f310, f600, f1000, f3000, f6000, f12000, f14000, f16000;
                int peak;
                f60 = CallWindowProcint(dllfunction, "getfft60", 0, 0, 0);
                f170 = CallWindowProcint(dllfunction, "getfft170", 0, 0, 0);
                f310 = CallWindowProcint(dllfunction, "getfft310", 0, 0, 0);
                f600 = CallWindowProcint(dllfunction, "getfft600", 0, 0, 0);
                f1000 = CallWindowProcint(dllfunction, "getfft1000", 0, 0, 0);
                f3000 = CallWindowProcint(dllfunction, "getfft3000", 0, 0, 0);
                f6000 = CallWindowProcint(dllfunction, "getfft6000", 0, 0, 0);
                f12000 = CallWindowProcint(dllfunction, "getfft12000", 0, 0, 0);
                f14000 = CallWindowProcint(dllfunction, "getfft14000", 0, 0, 0);
                f16000 = CallWindowProcint(dllfunction, "getfft16000", 0, 0, 0);
                peak = CallWindowProcint(dllfunction, "getfftpeak", 0, 0, 0);
                if (SpectrumAnalyzer != null)
                {
                    SpectrumAnalyzerEvent myspectrumevent = new SpectrumAnalyzerEvent();
                    myspectrumevent.f1000 = f1000;
                    myspectrumevent.f12000 = f12000;
                    myspectrumevent.f14000 = f14000;
                    myspectrumevent.f16000 = f16000;
                    myspectrumevent.f170 = f170;
                    myspectrumevent.f3000 = f3000;
                    myspectrumevent.f310 = f310;
                    myspectrumevent.f60 = f60;
                    myspectrumevent.f600 = f600;
                    myspectrumevent.f6000 = f6000;
                    myspectrumevent.peak = peak;
                    this.SpectrumAnalyzer(this, myspectrumevent);
                }

            }
        }

        /// <summary>
        /// Reports the playback position once per interval, and only while the engine's pause flag
        /// reads 0.
        /// </summary>
        private void timer4_Tick(object sender, EventArgs e) {
            if (0 == dllfunction) { return; }

            // Stopped during the retry loop, so a pumped message cannot start a second tick.
            timer4.Enabled = false;
            int position;
            do
            {
                position = CallWindowProcint(dllfunction, "getplaybackposition", 0, 0, 0);
                if (-1 != position) { break; }
                Application.DoEvents();
            } while (-1 == position);

            int pauseflag;
                    // A paused engine raises no position event, so a slider stays where it was.
                    pauseflag = CallWindowProcint(dllfunction, "getthepauseflag_", 0, 0, 0);
                    if (0 == pauseflag) {
                        if (PlayBackPosition != null) {
                            PlayBackPositionEventArgs b = new PlayBackPositionEventArgs(position);
                            this.PlayBackPosition(this, b);
                        }
                    }
            // Sets the interval back to one second after a three-second seek delay, and re-arms
            // only while timer1 runs.
            timer4.Interval = 1000;
            if (timer1.Enabled) {
                timer4.Enabled = true;
            }
            else {
                timer4.Enabled = false;
            }
        }
        /// <summary>
        /// Returns a 1-based position, or 0 when the text is not found, using an ordinal
        /// comparison. StartPos 0 and 1 both search from the start. For example, (4, "abcabc", "c")
        /// searches from index 3, finds index 5, and returns 6.
        /// </summary>
        public int vb6_InStr(int StartPos, string sSrc, string sFind)
        {
            if (0 != StartPos)
            {
                StartPos--;
            }
            int thereturn = sSrc.IndexOf(sFind,StartPos, StringComparison.Ordinal);
            if (-1 != thereturn)
            {
                return thereturn + 1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the last Length characters. For example, ("abcdef", 2) gives "ef". A Length at
        /// or beyond the string's length returns the whole string, a null string returns "", and a
        /// negative Length throws.
        /// </summary>
        public string vb6_Right(string str, int Length)
        {
            if (Length < 0)
            {
                throw new System.ArgumentException("Length");
            }
            if ((Length == 0) || (str == null))
            {
                return "";
            }
            int strlength = str.Length;
            if (Length >= strlength)
            {
                return str;
            }
            return str.Substring(strlength - Length, Length);
        }
        /// <summary>
        /// Returns the first Length characters. For example, ("abcdef", 2) gives "ab"; the rules
        /// for null, negative and oversized lengths match vb6_Right.
        /// </summary>
        public string vb6_Left(string str, int Length)
        {
            if (Length < 0)
            {
                throw new System.ArgumentException("Length");
            }
            if ((Length == 0) || (str == null))
            {
                return "";
            }
            if (Length >= str.Length)
            {
                return str;
            }
            return str.Substring(0, Length);

        }
        /// <summary>
        /// Removes only leading space characters, not tabs. For example, "  ab " becomes "ab ". A
        /// string that does not start with a space is returned as it is.
        /// </summary>
        public string vb6_LTrim(string str)
        {
            if ((str == null) || (str.Length == 0))
            {
                return "";
            }
            char Ch = str[0];
            if (Ch != ' ')
            {
                return str;
            }
            return str.TrimStart(' ');
        }
        /// <summary>
        /// Removes only trailing spaces. For example, " ab  " becomes " ab". Null or empty input
        /// returns "".
        /// </summary>
        public string vb6_RTrim(string str)
        {
            if ((str != null) && (str.Length != 0))
            {
                char Ch = str[str.Length - 1];
                if (Ch != ' ')
                {
                    return str;
                }
                return str.TrimEnd(' ');
            }
            return "";
        }
        /// <summary>
        /// Start is 1-based. For example, ("abcdef", 3, 2) gives "cd". When Start + Length passes
        /// the end, the rest of the string is returned, so ("abcdef", 5, 10) gives "ef". A Start
        /// beyond the length returns "".
        /// </summary>
        public string vb6_Mid(string str, int Start, int Length)
        {
            if (Start <= 0)
            {
                throw new System.ArgumentException("Start");
            }
            if (Length < 0)
            {
                throw new System.ArgumentException("Length");
            }
            if ((Length == 0) || (str == null))
            {
                return "";
            }
            int strlength = str.Length;
            if (Start > strlength)
            {
                return "";
            }
            if ((Start + Length) > strlength)
            {
                return str.Substring(Start - 1);
            }
            return str.Substring(Start - 1, Length);
        }
        /// <summary>
        /// Returns the characters in reverse order. For example, "abc" becomes "cba". Null or empty
        /// input returns "".
        /// </summary>
        public string vb6_StrReverse(string Expression)
        {
            if (Expression == null)
            {
                return "";
            }
            int strlength = Expression.Length;
            if (strlength == 0)
            {
                return "";
            }
            char[] chArray = Expression.ToCharArray();
            Array.Reverse(chArray);
            return new string(chArray);
        }
        /// <summary>
        /// Cleanup runs in a fixed order. Playback and timers stop first. Then the engine is told
        /// to unload, the module is freed, and the file is deleted, which can only succeed once the
        /// module is freed. The folder goes last.
        /// </summary>
        protected override void Dispose(bool disposing) {

            // Runs only when createdll recorded a file path.
            if (filetodelete.Length > 0) {

                

                // Stops the timers before the export pointer is cleared, so no tick calls a freed
                // export.
                this.CancelPlayback();
                instance--;
                if (0 != dllfunction) {
                    // The pointer is zeroed right after the unload command, so the members that
                    // check it become no-ops.
                    CallWindowProcint(dllfunction, "unloaddllnow", 0, 0, 0);
                    dllfunction = 0;
                }

                if (dlltoload != 0) {
                    FreeLibrary(dlltoload);
                    dlltoload = 0;
                }
                OutputDebugString("instance " + instance.ToString());

                // Failure to delete is ignored; a later createdll removes or reuses the leftover
                // file.
                try {
                    File.Delete(filetodelete);
                }
                catch { }
            }
            // Directory.Delete without recursion removes only an empty folder. It throws, and the
            // catch keeps the folder, while another control's DLL is still inside.
            if (foldertodelete.Length > 0) {
                try {
                    Directory.Delete(foldertodelete);
                }
                catch { }
            
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Windows Forms timers tick on the UI thread through the message loop, which is why the
        /// DoEvents loops in the tick handlers can let other ticks run.
        /// </summary>
        private Timer timer1;
        private Timer timer2;
        private Timer timer3;
        private Timer timer4;
        private System.ComponentModel.IContainer components;
        private SaveFileDialog save1;
        private OpenFileDialog open1;

        /// <summary>
        /// Timers are created disabled; timer1 ticks every 500 milliseconds, timer2 at the default
        /// 100, timer3 at 50 and timer4 at 1000. The minimum and maximum sizes are both 40 by 40,
        /// which fixes the control's size.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.timer3 = new System.Windows.Forms.Timer(this.components);
            this.timer4 = new System.Windows.Forms.Timer(this.components);
            this.save1 = new System.Windows.Forms.SaveFileDialog();
            this.open1 = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 500;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // timer2
            // 
            this.timer2.Tick += new System.EventHandler(this.timer2_Tick);
            // 
            // timer3
            // 
            this.timer3.Interval = 50;
            this.timer3.Tick += new System.EventHandler(this.timer3_Tick);
            // 
            // timer4
            // 
            this.timer4.Interval = 1000;
            this.timer4.Tick += new System.EventHandler(this.timer4_Tick);
            // 
            // openFileDialog1
            // 
            this.open1.FileName = "openFileDialog1";
            // 
            // rspmp3net
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(0, 0, 192);
            this.BackgroundImage = MP3NetLibrary.Properties.Resources.imagem;
            this.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.MaximumSize = new System.Drawing.Size(40, 40);
            this.MinimumSize = new System.Drawing.Size(40, 40);
            this.Name = "rspmp3net";
            this.Size = new System.Drawing.Size(36, 36);
            this.Load += new System.EventHandler(this.rspmp3net_Load);
            this.ChangeUICues += new System.Windows.Forms.UICuesEventHandler(this.rspmp3net_ChangeUICues);
            this.ResumeLayout(false);
        }
    }
}
