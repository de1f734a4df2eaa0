/*
 * Hosts the player control on a Windows Forms form and writes its status, progress, media, error
 * and finish events to the console. It starts playing the single MP3 path it is given once the
 * form is shown. When playback finishes it closes the form, which ends the message loop.
 */
using System;
using System.Windows.Forms;
using MP3NetLibrary;

// Shows a form hosting the control, plays the MP3 named on the command line and prints the
// control's events until Finished.
static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        if (args.Length != 1) { Console.WriteLine("usage: Example.exe file.mp3"); return; }
        Form form = new Form();
        form.Text = "MP3NetLib example";
        RSPMP3Net player = new RSPMP3Net();
        form.Controls.Add(player);
        player.Status += (s, e) => Console.WriteLine("Status: " + e.StatusValue);
        player.Progress += (s, e) => Console.WriteLine("Progress: " + e.ProgressAsString + " (" + e.ProgressAsLong + " s)");
        player.MediaFileSettings += (s, e) => Console.WriteLine("MediaFileSettings: " + e.Samplerate + " Hz, "
            + e.Channels + " channels, " + e.Bitrate + " kbit/s, " + e.Mpeg_Version + " " + e.Mpeg_Layer + ", " + e.Mpeg_Mode + (e.Is_VBR ? ", VBR" : ""));
        player.ErrorCode += (s, e) => Console.WriteLine("ErrorCode: " + e.ErrorNumber + " " + e.ErrorDescription);
        // Closing the form makes Application.Run return, and the program then ends.
        player.Finished += (s, e) => { Console.WriteLine("Finished"); form.Close(); };
        // Playback starts from Shown rather than before Application.Run, so the control is already
        // on a visible form with a running message loop.
        form.Shown += (s, e) => player.PlayFile(args[0]);
        Application.Run(form);
    }
}
