/*
 * Checks the control's helper methods that need no audio output: settings saved by one control and
 * read by a later one, the one-name queue, playlist stepping with and without repeat, shuffle
 * rounds, wave-out device and path queries, the finished-message registration and the VB6-style
 * string helpers. Each test builds a Rig and disposes it, so the control is released when the test
 * ends.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class ControlTests
{
    [Fact]
    public void SettingsPersistAcrossControls()
    {
        // A fresh GUID as the value means a match can only come from the save made in this run.
        string value = System.Guid.NewGuid().ToString();
        using (Rig rig = new Rig()) { rig.Player.Savesettings("test key", value); }
        using (Rig rig = new Rig())
        {
            Assert.Equal(value, rig.Player.Getsettings("test key", "default"));
            // A key that was never saved returns the default passed in.
            Assert.Equal("default", rig.Player.Getsettings("never saved " + value, "default"));
        }
    }

    [Fact]
    public void QueuedNameComesBackOnce()
    {
        using (Rig rig = new Rig())
        {
            rig.Player.AddToQueue("/music/next.mp3");
            Assert.Equal("/music/next.mp3", rig.Player.RemoveFromQueue());
            // Once the queued name has been taken, the empty queue answers with the empty string.
            Assert.Equal("", rig.Player.RemoveFromQueue());
        }
    }

    [Fact]
    public void PlaylistStepsWrapsWithRepeatAndShufflesEachIndexOncePerRound()
    {
        using (Rig rig = new Rig())
        {
            rig.Player.ResetPlaylist();
            for (int i = 0; i < 4; i++) { rig.Player.AddItemToPlaylist(); }
            // With four items (indexes 0 to 3) and item 2 playing, next is 3. After 3, with repeat
            // off, the end of the list gives -1. With repeat on, it wraps to 0.
            rig.Player.SetFilePlayingPlaylist(2);
            Assert.Equal(3, rig.Player.GetNextItemPlaylist());
            Assert.Equal(-1, rig.Player.GetNextItemPlaylist());
            rig.Player.EnableRepeatPlaylist(true);
            Assert.Equal(0, rig.Player.GetNextItemPlaylist());

            // Four shuffle draws on four items must together be a permutation of 0..3. The fifth
            // draw, with repeat still on, starts a new round and stays in range.
            List<int> round = Enumerable.Range(0, 4).Select(i => rig.Player.GetShuffleNextItemPlaylist()).ToList();
            Assert.Equal(new[] { 0, 1, 2, 3 }, round.OrderBy(i => i));
            Assert.InRange(rig.Player.GetShuffleNextItemPlaylist(), 0, 3);
            rig.Player.EnableRepeatPlaylist(false);
            rig.Player.ResetPlaylist();
            for (int i = 0; i < 2; i++) { rig.Player.AddItemToPlaylist(); }
            // With repeat off, two draws use up both items of the new list, so the third draw
            // reports -1.
            rig.Player.GetShuffleNextItemPlaylist();
            rig.Player.GetShuffleNextItemPlaylist();
            Assert.Equal(-1, rig.Player.GetShuffleNextItemPlaylist());
        }
    }

    [Fact]
    public void DevicesAndPaths()
    {
        string file = Rig.Data("sine1k.mp3"), folder = System.IO.Path.GetDirectoryName(file);
        using (Rig rig = new Rig())
        {
            // The machine running the tests is expected to expose exactly one wave-out device.
            Assert.Equal(1, rig.Player.GetNumberofWaveOutDevices());
            Assert.NotEqual("", rig.Player.GetWaveOutDevicesName(0));
            // IsPathFile is true only for the existing file and IsPathFolder only for the existing
            // folder. The name with an extra x exists as neither.
            Assert.Equal(new[] { true, false, false }, new[] { file, folder, file + "x" }.Select(rig.Player.IsPathFile));
            Assert.Equal(new[] { false, true, false }, new[] { file, folder, file + "x" }.Select(rig.Player.IsPathFolder));
            Assert.Equal("sine1k.mp3", rig.Player.StripPath(file));
            // StripPath is expected to keep only the part after the last separator, for both a
            // literal backslash path and a bare name.
            Assert.Equal("song.mp3", rig.Player.StripPath(@"C:\music\song.mp3"));
            Assert.Equal("song.mp3", rig.Player.StripPath("song.mp3"));
            Assert.Equal("MP3NetLib", rig.Player.ControlName());
        }
    }

    [Fact]
    public void RegisteredWindowGetsTheFinishedMessage()
    {
        using (Rig rig = new Rig())
        {
            // Window handle 1234 is registered for the finished message. The 700 ms pump lets the
            // control's timers run, and the debug trace must show the message going to that
            // handle.
            rig.Player.RegisterFinishedEventMessage(true, 1234);
            rig.Player.PlayFile("");
            rig.Player.PlayFile(Rig.Data("sine1k.mp3"));
            Rig.Pump(700);
            Assert.Contains("finished message to window 1234", rig.Debug);
        }
    }

    [Fact]
    public void Vb6StringHelpers()
    {
        using (Rig rig = new Rig())
        {
            var p = rig.Player;
            // vb6_InStr is 1-based and returns 0 when nothing is found: "b" is at position 2 of
            // "abc", and searching "abab" from position 3 finds the second "b" at 4.
            Assert.Equal(new[] { 2, 0, 4 }, new[] { p.vb6_InStr(1, "abc", "b"), p.vb6_InStr(1, "abc", "x"), p.vb6_InStr(3, "abab", "b") });
            // Left and Mid clamp a count past the end, and Mid starting beyond the end gives "".
            // LTrim and RTrim each trim one side only, and StrReverse reverses the string.
            Assert.Equal(new[] { "he", "lo", "hello", "ello", "", "x ", " x", "cba" }, new[] {
                p.vb6_Left("hello", 2), p.vb6_Right("hello", 2), p.vb6_Left("hello", 9), p.vb6_Mid("hello", 2, 10),
                p.vb6_Mid("hello", 9, 1), p.vb6_LTrim("  x "), p.vb6_RTrim(" x  "), p.vb6_StrReverse("abc") });
        }
    }
}
