/*
 * Hosts one control per test and records what its events report, so a test acts on Player and then
 * asserts on the lists and last-seen values. The lists grow for the life of the Rig, and the
 * scalar fields keep the last value. PeakLeft instead keeps the highest left level and must be
 * reset by hand between plays. Data locates files beside the test binaries, Scratch makes unique
 * writable copies, and Pump runs the message loop so the control's timers raise events.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MP3NetLibrary;

/// <summary>
/// A control as a program hosts it, with what its events reported, and the test files.
/// </summary>
public sealed class Rig : IDisposable
{
    public readonly RSPMP3Net Player = new RSPMP3Net();
    public readonly List<string> Statuses = new List<string>();
    public readonly List<string> Debug = new List<string>();
    public readonly List<int> Errors = new List<int>();
    public readonly List<int> Buffering = new List<int>();
    public readonly List<int> Positions = new List<int>();
    /// <summary>
    /// Finished counts Finished events, and PeakLeft holds the largest left-channel level seen so
    /// far.
    /// </summary>
    public int Finished, PeakLeft;
    public ProgressEventArgs Progress;
    public TimePositionEventArgs Time;
    public MediaFileSettingsEventArgs Media;
    public SpectrumAnalyzerEvent Spectrum;

    public Rig()
    {
        Player.Status += (s, e) => Statuses.Add(e.StatusValue);
        Player.DebugInformation += (s, e) => Debug.Add(e.DebugString);
        Player.ErrorCode += (s, e) => Errors.Add(e.ErrorNumber);
        Player.Bufferizing += (s, e) => Buffering.Add(e.Status);
        Player.PlayBackPosition += (s, e) => Positions.Add(e.NewValue);
        Player.Finished += (s, e) => Finished++;
        Player.PeakLevel += (s, e) => PeakLeft = Math.Max(PeakLeft, e.LeftChannel);
        Player.Progress += (s, e) => Progress = e;
        Player.TimePosition += (s, e) => Time = e;
        Player.MediaFileSettings += (s, e) => Media = e;
        // Only spectra with a nonzero peak are kept, so silent frames do not overwrite the last
        // useful reading.
        Player.SpectrumAnalyzer += (s, e) => { if (e.peak > 0) { Spectrum = e; } };
    }

    public static string Data(string name)
    {
        return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
    }

    /// <summary>A fresh copy of a test file, or a new file with the given bytes.</summary>
    public static string Scratch(string name, byte[] bytes = null)
    {
        string dir = Path.Combine(Path.GetTempPath(), "mp3netlib-tests");
        Directory.CreateDirectory(dir);
        // A GUID prefix makes each copy unique, so tests can change files without affecting each
        // other. The copies are not deleted afterwards.
        string path = Path.Combine(dir, Guid.NewGuid().ToString("N") + "_" + name);
        // When no bytes are given, the copy is made from the data file of the same name.
        File.WriteAllBytes(path, bytes ?? File.ReadAllBytes(Data(name)));
        return path;
    }

    /// <summary>Runs the message loop, as the host form would, so the control's timers tick.</summary>
    public static void Pump(int milliseconds)
    {
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        while (DateTime.Now < end)
        {
            Application.DoEvents();
            // Sleeping between DoEvents calls avoids a busy loop. The wait is measured by wall
            // clock, so it lasts at least the requested span.
            Thread.Sleep(10);
        }
    }

    public void Dispose()
    {
        Player.Dispose();
    }
}
