/*
 * Covers the control's file transformations: MP3 to WAV conversion with the error number for each
 * kind of bad input, password encryption of a file and playing it back, and the volume tag that
 * normalization writes and reads. Files that get changed are Scratch copies, so the shared data
 * folder is never written. Results come from the Rig's event lists or from reading the written
 * bytes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class ConvertTests
{
    [Fact]
    public void Mp3BecomesPcmWavOfTheSameRateChannelsAndLength()
    {
        // An empty scratch file gives a unique output path, which the conversion then overwrites.
        string wav = Rig.Scratch("out.wav", new byte[0]);
        using (Rig rig = new Rig())
        {
            rig.Player.ConvertMP3ToWav(Rig.Data("vbr_mono.mp3"), wav);
            // On success the ErrorCode event fires exactly once, with 0.
            Assert.Equal(new[] { 0 }, rig.Errors);
        }
        byte[] w = File.ReadAllBytes(wav);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(w, 0, 4));
        // These offsets follow the 44-byte PCM header: format code 1 at 20, channels at 22, sample
        // rate at 24, bits per sample at 34 and data size at 40.
        Assert.Equal(1, BitConverter.ToInt16(w, 20));
        Assert.Equal(1, BitConverter.ToInt16(w, 22));
        Assert.Equal(22050, BitConverter.ToInt32(w, 24));
        Assert.Equal(16, BitConverter.ToInt16(w, 34));
        // For a 2 s mono 16-bit file at 22050 Hz, the data is 22050 × 2 s × 2 bytes = 88200 bytes,
        // and it is exactly everything after the header.
        Assert.Equal(22050 * 2 * 2, BitConverter.ToInt32(w, 40));
        Assert.Equal(w.Length - 44, BitConverter.ToInt32(w, 40));
    }

    /// <summary>
    /// Each case pairs a kind of bad conversion with the single error number the control must
    /// report: same input and output, empty input, empty output, missing input, an output folder
    /// that does not exist, and a file holding only text.
    /// </summary>
    [Theory]
    [InlineData("same", 2)]
    [InlineData("emptyin", 3)]
    [InlineData("emptyout", 4)]
    [InlineData("missing", 5)]
    [InlineData("unwritable", 42)]
    [InlineData("text", 49)]
    public void BadConversionsGiveTheirErrors(string kind, int error)
    {
        string mp3 = Rig.Data("cbr_stereo.mp3");
        string wav = Rig.Scratch("out.wav", new byte[0]);
        string input = kind == "emptyin" ? "" : kind == "missing" ? mp3 + ".missing"
            : kind == "text" ? Rig.Scratch("text.mp3", System.Text.Encoding.ASCII.GetBytes("only text\n")) : mp3;
        // Uppercasing the input path names the same file on a case-insensitive file system, so the
        // "same" case must be caught regardless of case.
        string output = kind == "same" ? mp3.ToUpper() : kind == "emptyout" ? ""
            : kind == "unwritable" ? "/nonexistent-folder/out.wav" : wav;
        using (Rig rig = new Rig())
        {
            rig.Player.ConvertMP3ToWav(input, output);
            Assert.Equal(new[] { error }, rig.Errors);
        }
    }

    [Fact]
    public void EncryptedCopyPlaysOnlyWithEncryptionOn()
    {
        string plain = Rig.Data("cbr_stereo.mp3");
        string secret = Rig.Scratch("secret.mp3", new byte[0]);
        using (Rig rig = new Rig())
        {
            rig.Player.EncryptFile(plain, secret, "password");
            byte[] a = File.ReadAllBytes(plain), b = File.ReadAllBytes(secret);
            Assert.Equal(a.Length, b.Length);
            // The copy keeps the original length, but more than half its bytes differ from the
            // plain MP3.
            Assert.True(a.Zip(b, (x, y) => x != y).Count(d => d) > a.Length / 2);

            // With encryption on and the same password, opening the copy yields the original's
            // 44100 Hz joint stereo frames and 2000 ms length.
            rig.Player.UseEncryption(true, "password");
            rig.Player.OpenFile(secret);
            Assert.Equal(44100, rig.Player.GetSamplerate());
            Assert.Equal("Joint Stereo", rig.Player.GetMpegMode());
            Assert.Equal(2000, rig.Player.GetLengthMilliseconds);

            // With encryption off a plain file still opens, but the encrypted copy yields no
            // frames, so its sample rate reads 0.
            rig.Player.UseEncryption(false, "password");
            rig.Player.OpenFile(plain);
            Assert.Equal(2000, rig.Player.GetLengthMilliseconds);
            rig.Player.OpenFile(secret);
            Assert.Equal(0, rig.Player.GetSamplerate());
        }
    }

    [Fact]
    public void VolumeTagIsWrittenAndSurvivesAnId3v2Write()
    {
        string file = Rig.Scratch("vbr_mono.mp3");
        using (Rig rig = new Rig())
        {
            // CheckVolumeTag returns 0 before GenerateVolumeTag and 1 after it. Writing an ID3v2
            // tag afterwards must leave the volume tag in place.
            Assert.Equal(0, rig.Player.CheckVolumeTag(file));
            Assert.Equal(0, rig.Player.GenerateVolumeTag(file));
            Assert.Equal(1, rig.Player.CheckVolumeTag(file));
            rig.Player.Write_ID3_v2_tag(file, "1", "Title", "", "", "", "", "", "", "", "", "", "");
            Assert.Equal(1, rig.Player.CheckVolumeTag(file));
        }
    }

    [Theory]
    [InlineData("plain")]
    [InlineData("writetag")]
    [InlineData("fast")]
    [InlineData("writetagfast")]
    public void OnTheFlyNormalizationRaisesAQuietFile(string form)
    {
        // Each form of on-the-fly normalization must raise a quiet file's peak. The first play,
        // without normalization, records the plain peak to compare against.
        string file = Rig.Scratch("vbr_mono.mp3");
        using (Rig rig = new Rig())
        {
            rig.Player.PlayFile(file);
            Rig.Pump(500);
            int plainPeak = rig.PeakLeft;
            rig.Player.CancelPlayback();

            if (form == "plain") rig.Player.EnableOnTheFlyVolumeNormalization(true);
            if (form == "writetag") rig.Player.EnableOnTheFlyVolumeNormalizationAndWriteTAG(true);
            if (form == "fast") rig.Player.EnableOnTheFlyVolumeNormalizationFast(true);
            if (form == "writetagfast") rig.Player.EnableOnTheFlyVolumeNormalizationAndWriteTAGFast(true);
            // The peak is reset here because the Rig keeps the highest level seen across all
            // plays.
            rig.PeakLeft = 0;
            rig.Player.PlayFile(file);
            Rig.Pump(500);
            Assert.True(rig.Player.IsUsingNormalization());
            // The factor comes back as text with a dot decimal, so it is parsed with the invariant
            // culture. A value above 1 means the audio is amplified.
            double factor = double.Parse(rig.Player.NormalizationFactor(), System.Globalization.CultureInfo.InvariantCulture);
            Assert.True(factor > 1);
            Assert.True(rig.Media.IsUsingNormalization);
            Assert.Equal(rig.Player.NormalizationFactor(), rig.Media.NormalizationFactor);
            // The new peak must reach the plain peak times the factor, capped at 100, within 5
            // units. For example, a plain peak of 30 with factor 2.5 expects at least 70.
            Assert.InRange(rig.PeakLeft, Math.Min(100, plainPeak * factor) - 5, 100);
            // Only the WriteTAG forms leave a volume tag in the file.
            Assert.Equal(form.StartsWith("writetag") ? 1 : 0, rig.Player.CheckVolumeTag(file));

            // Disabling through the plain method must turn normalization off whichever form
            // enabled it.
            rig.Player.EnableOnTheFlyVolumeNormalization(false);
            Assert.False(rig.Player.IsUsingNormalization());
        }
    }
}
