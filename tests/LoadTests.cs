/*
 * Checks how each control gets its engine. A new control extracts an engine DLL into a temp
 * folder, works at once, and its extracted file is gone after Dispose. Disposing one control must
 * not stop another, and a control made later still loads an engine of its own.
 */
using System.IO;
using MP3NetLibrary;
using Xunit;

public class LoadTests
{
    [Fact]
    public void NewControlLoadsItsEngineAndDisposeRemovesTheExtractedFile()
    {
        string folder = Path.Combine(Path.GetTempPath(), "ValvaTia");
        RSPMP3Net player = new RSPMP3Net();
        // Finding any extracted copy that matches this name pattern proves the extraction
        // happened.
        string[] extracted = Directory.GetFiles(folder, "MP3NetLib_3.1.0.*.dll");
        Assert.NotEmpty(extracted);
        Assert.Equal("00:00:00", player.GetLengthString);
        Assert.True(player.IsPathFolder(folder));
        player.Dispose();
        foreach (string file in extracted) { Assert.False(File.Exists(file)); }
    }

    [Fact]
    public void AControlMadeAfterAnotherIsDisposedGetsAnEngineOfItsOwn()
    {
        RSPMP3Net first = new RSPMP3Net();
        using (RSPMP3Net second = new RSPMP3Net())
        {
            first.Dispose();
            second.PlayFile(Rig.Data("cbr_stereo.mp3"));
            RSPMP3Net third = new RSPMP3Net();
            // The third control starts stopped, and disposing it must leave the second one still
            // playing.
            Assert.Equal("stop", third.GetStatus());
            third.Dispose();
            Assert.Equal("play", second.GetStatus());
        }
    }
}
