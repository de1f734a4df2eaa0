/*
 * Exercises playback as a host would use it: blocking and non-blocking play,
 * open/resume/pause/cancel, seeking, media info, looping, levels and spectrum, bad input, HTTP
 * streaming with buffering and saving, memory playback, and device and effect settings. Most tests
 * play a real data file, pump the message loop so the control's timers raise events, and then read
 * what the Rig collected. FloatWav builds a WAV header the control must reject, and Serve hands
 * one file over a loopback HTTP connection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MP3NetLibrary;
using Xunit;

public class PlaybackTests
{
    [Fact]
    public void PlayFileWithWaitPlaysInRealTimeThroughToFinished()
    {
        using (Rig rig = new Rig())
        {
            Stopwatch clock = Stopwatch.StartNew();
            // The second argument makes PlayFile return only after playback ends, so every event
            // up to Finished has already been collected.
            rig.Player.PlayFile(Rig.Data("cbr_stereo.mp3"), true);
            // The 2 s file must take at least 1.8 s, which shows it played in real time rather
            // than being decoded all at once. The 6 s ceiling allows for slow machines.
            Assert.InRange(clock.ElapsedMilliseconds, 1800, 6000);
            Assert.Equal(1, rig.Finished);
            Assert.Equal(new[] { 0 }, rig.Errors);
            Assert.Equal("play", rig.Statuses.First());
            Assert.Equal("stop", rig.Statuses.Last());
            // Progress and time end at 2 s, and the last position event is 1000, the top of the
            // position scale used by SeekTo.
            Assert.Equal("00:00:02", rig.Progress.ProgressAsString);
            Assert.Equal(2, rig.Time.TimeAsSeconds);
            Assert.Equal(1000, rig.Positions.Last());
            Assert.Equal("stop", rig.Player.GetStatus());
        }
    }

    [Fact]
    public void OpenHoldsUntilResumeThenPauseFreezesAndCancelStops()
    {
        using (Rig rig = new Rig())
        {
            // OpenFile loads the file but holds it: after pumping, the status is still stop and
            // the time is still 0.
            rig.Player.OpenFile(Rig.Data("cbr_stereo.mp3"));
            Rig.Pump(300);
            Assert.Equal("stop", rig.Player.GetStatus());
            Assert.Equal(0, rig.Player.GetTimeMilliseconds);

            rig.Player.ResumePlayback();
            Rig.Pump(500);
            Assert.Equal(RSPMP3Net.StatusValue.playing, rig.Player.GetStatusLong());
            // After 500 ms of pumping the time must be between 300 and 1000 ms, allowing for timer
            // start-up.
            Assert.InRange(rig.Player.GetTimeMilliseconds, 300, 1000);

            rig.Player.PausePlayback();
            // While paused, the time must stay at the value read here.
            int frozen = rig.Player.GetTimeMilliseconds;
            Rig.Pump(600);
            Assert.Equal("paused", rig.Player.GetStatus());
            Assert.Equal(frozen, rig.Player.GetTimeMilliseconds);
            Assert.Contains("paused", rig.Statuses);

            rig.Player.ResumePlayback();
            Assert.Equal("play", rig.Player.GetStatus());
            rig.Player.CancelPlayback();
            Assert.Equal("stop", rig.Statuses.Last());
            Assert.Equal(RSPMP3Net.StatusValue.STOPPED, rig.Player.GetStatusLong());
            // Cancel ends in stop but must not raise Finished.
            Assert.Equal(0, rig.Finished);
        }
    }

    /// <summary>
    /// Builds a 44-byte WAV header with format code 3 (IEEE float), one channel, 44100 Hz, 32 bits
    /// per sample and an empty data chunk. Playing it must fail with error 30.
    /// </summary>
    static byte[] FloatWav()
    {
        byte[] wav = new byte[44];
        Encoding.ASCII.GetBytes("RIFF").CopyTo(wav, 0);
        Encoding.ASCII.GetBytes("WAVEfmt ").CopyTo(wav, 8);
        wav[16] = 16; wav[20] = 3; wav[22] = 1; wav[34] = 32;
        BitConverter.GetBytes(44100).CopyTo(wav, 24);
        Encoding.ASCII.GetBytes("data").CopyTo(wav, 36);
        return wav;
    }

    /// <summary>
    /// Each bad input must raise exactly its one error number and still raise Finished once. The
    /// inputs are an empty name, a missing file, text that is not MPEG, and the float WAV.
    /// </summary>
    [Theory]
    [InlineData("", 3)]
    [InlineData("missing", 20)]
    [InlineData("text", 49)]
    [InlineData("float", 30)]
    public void BadInputFinishesWithItsError(string kind, int error)
    {
        string file = kind == "" ? "" : kind == "missing" ? Rig.Data("missing.mp3")
            : kind == "text" ? Rig.Scratch("text.mp3", Encoding.ASCII.GetBytes("not an MPEG file, only text\n"))
            : Rig.Scratch("float.wav", FloatWav());
        using (Rig rig = new Rig())
        {
            rig.Player.PlayFile(file, true);
            Assert.Equal(new[] { error }, rig.Errors);
            Assert.Equal(1, rig.Finished);
        }
    }

    [Fact]
    public void SeekMovesThePositionOnTheScaleAndInSeconds()
    {
        using (Rig rig = new Rig())
        {
            rig.Player.OpenFile(Rig.Data("cbr_stereo.mp3"));
            Assert.True(rig.Player.CanSeek());
            // The seek scale runs from 0 to 1000 over the file's length, so 500 on a 2000 ms file
            // lands at 1000 ms.
            rig.Player.SeekTo(500);
            Assert.Equal(1000, rig.Player.GetTimeMilliseconds);
            Assert.Equal(500, rig.Player.PlayBackPositionProperty);
            // SeekBasedOnSeconds takes seconds, so 1.5 gives 1500 ms. The time string shows whole
            // seconds only, so it reads 00:00:01.
            rig.Player.SeekBasedOnSeconds(1.5);
            Assert.Equal(1500, rig.Player.GetTimeMilliseconds);
            Assert.Equal("00:00:01", rig.Player.GetTimeString);
        }
    }

    [Fact]
    public void DisableSliderUpdateDuringSeekHoldsPositionEvents()
    {
        using (Rig rig = new Rig())
        {
            rig.Player.PlayFile(Rig.Data("cbr_stereo.mp3"));
            // After this call the control must raise no PlayBackPosition events, so the cleared
            // list stays empty through 1.5 s of playback.
            rig.Player.DisableSliderUpdateDuringSeek();
            rig.Positions.Clear();
            Rig.Pump(1500);
            Assert.Empty(rig.Positions);
        }
    }

    /// <summary>
    /// Each row lists a data file's expected frame facts. The bitrate is allowed 4 kbit/s either
    /// way.
    /// </summary>
    [Theory]
    [InlineData("cbr_stereo.mp3", 44100, 2, 128, "MPEG 1", "Joint Stereo", false)]
    [InlineData("vbr_mono.mp3", 22050, 1, 59, "MPEG 2", "Mono", true)]
    public void MediaInfoComesFromTheFramesOfTheFile(string name, int rate, int channels, int bitrate, string version, string mode, bool vbr)
    {
        using (Rig rig = new Rig())
        {
            rig.Player.PlayFile(Rig.Data(name));
            Rig.Pump(400);
            Assert.Equal(rate, rig.Player.GetSamplerate());
            Assert.Equal(channels, rig.Player.GetChannels());
            Assert.InRange(rig.Player.GetBitrate(), bitrate - 4, bitrate + 4);
            Assert.Equal(version, rig.Player.GetMpegVersion());
            Assert.Equal("Layer III", rig.Player.GetMpegLayer());
            Assert.Equal(mode, rig.Player.GetMpegMode());
            Assert.Equal(vbr, rig.Player.GetVBR());
            // GetLength gives whole seconds, while the millisecond length may fall anywhere from
            // 1950 to 2100 ms.
            Assert.Equal(2, rig.Player.GetLength);
            Assert.InRange(rig.Player.GetLengthMilliseconds, 1950, 2100);
            Assert.Equal("00:00:02", rig.Player.GetLengthString);
            // The MediaFileSettings event must report the same values as the getters.
            Assert.Equal(rate, rig.Media.Samplerate);
            Assert.Equal(mode, rig.Media.Mpeg_Mode);
            Assert.Equal(vbr, rig.Media.Is_VBR);
        }
    }

    [Fact]
    public void LoopPlaybackPlaysPastTheEnd()
    {
        using (Rig rig = new Rig())
        {
            // With LoopPlayback on, pumping 2.8 s must carry playback past the end of the file
            // without raising Finished, leaving the status at play.
            rig.Player.LoopPlayback = true;
            rig.Player.PlayFile(Rig.Data("sine1k.mp3"));
            Rig.Pump(2800);
            Assert.Equal("play", rig.Player.GetStatus());
            Assert.Equal(0, rig.Finished);
            rig.Player.CancelPlayback();
        }
    }

    [Fact]
    public void LevelsAndSpectrumFollowTheSamplesAndTheVolume()
    {
        int full, half;
        using (Rig rig = new Rig())
        {
            rig.Player.EnableSpectrumAnalyzer(true);
            rig.Player.PlayFile(Rig.Data("sine1k.mp3"));
            Rig.Pump(600);
            SpectrumAnalyzerEvent s = rig.Spectrum;
            // The 1 kHz sine must put its peak in the 1000 Hz band, at more than twice any other
            // band.
            Assert.Equal(s.peak, s.f1000);
            Assert.True(s.f1000 > 2 * new[] { s.f60, s.f170, s.f310, s.f600, s.f3000, s.f6000, s.f12000 }.Max());
            full = rig.PeakLeft;
            Assert.InRange(full, 40, 55);
        }
        using (Rig rig = new Rig())
        {
            int volume = 50;
            // Halving both the gain and the internal volume should scale the peak by 0.5 × 0.5, a
            // quarter. For example, a full peak of 48 expects 10 to 14.
            rig.Player.SetVolumeGain(ref volume);
            rig.Player.InternalVolume(50);
            rig.Player.PlayFile(Rig.Data("sine1k.mp3"));
            Rig.Pump(600);
            half = rig.PeakLeft;
        }
        Assert.InRange(half, full / 4 - 2, full / 4 + 2);
    }

    /// <summary>Serves one file once over HTTP on loopback; returns its URL.</summary>
    static string Serve(byte[] body)
    {
        // Port 0 lets the system pick a free port, which is read back below to build the URL.
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Task.Run(() =>
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream net = client.GetStream())
            {
                StreamReader request = new StreamReader(net);
                // Reads the request headers up to the blank line before answering. The response
                // has no Content-Length, so closing the connection marks the end of the body.
                while (request.ReadLine().Length > 0) { }
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: audio/mpeg\r\n\r\n");
                net.Write(head, 0, head.Length);
                net.Write(body, 0, body.Length);
            }
            // Only one connection is served; the listener stops after the first.
            listener.Stop();
        });
        return "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/song.mp3";
    }

    [Fact]
    public void StreamPlaysFromHttpBuffersAndSavesWhatItReceived()
    {
        byte[] song = File.ReadAllBytes(Rig.Data("cbr_stereo.mp3"));
        string saved = Rig.Scratch("saved.mp3", new byte[0]);
        using (Rig rig = new Rig())
        {
            rig.Player.SetStreamingBuffer(8000);
            rig.Player.SaveStreamingFile(true, saved);
            rig.Player.PlayFile(Serve(song), true);
            // Buffering must report 1 and then 2, and a stream must report that it cannot seek.
            Assert.Equal(new[] { 1, 2 }, rig.Buffering);
            Assert.False(rig.Player.CanSeek());
            Assert.Equal(new[] { 0 }, rig.Errors);
            Assert.Equal(44100, rig.Media.Samplerate);
        }
        // The saved file must equal the served bytes exactly. It is read only after the Rig has
        // been disposed.
        Assert.Equal(song, File.ReadAllBytes(saved));
    }

    [Fact]
    public void SmallFileIsReadIntoMemoryFirst()
    {
        using (Rig rig = new Rig())
        {
            // With a limit of 100000, the VBR file is read into memory first, which shows as the
            // same 1 then 2 buffering events.
            rig.Player.PlayFromMemoryFileSizeLimit(100000);
            rig.Player.PlayFile(Rig.Data("vbr_mono.mp3"));
            Rig.Pump(1200);
            Assert.Equal(new[] { 1, 2 }, rig.Buffering);
        }
    }

    [Fact]
    public void DeviceAndEffectSettingsAreKeptAndReported()
    {
        using (Rig rig = new Rig())
        {
            // SetPriority hands back the lowercase name through its ref argument for a valid name,
            // and raises error 46 for an unknown one.
            string priority = "HIGH";
            rig.Player.SetPriority(ref priority);
            Assert.Equal("high", priority);
            priority = "fastest";
            rig.Player.SetPriority(ref priority);
            Assert.Equal(new[] { 46 }, rig.Errors);
            rig.Player.SetWaveOutDevice(0);
            rig.Player.EnableEcho(true, 300);
            rig.Player.EqualizerSettings(1, 2, 3, 4, 5, 6, 7, 8, 9, 10);
            rig.Player.PlayFile(Rig.Data("sine1k.mp3"));
            Rig.Pump(800);
            // The debug trace shows that each setting reached the engine, for example echo enabled
            // with 300.
            Assert.Contains("priority 2 0", rig.Debug);
            Assert.Contains("setwaveoutdevice 0 0", rig.Debug);
            Assert.Contains("enableecho 1 300", rig.Debug);
            Assert.Contains("equalizerset9 9 10", rig.Debug);
        }
    }
}
