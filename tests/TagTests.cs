/*
 * Checks the ID3 tag methods on scratch copies. ID3v1 write, read and removal are proven by the
 * file size, ID3v2 write, read, replace and removal by the audio bytes, and the genre list by its
 * events. As the asserts show, the tag methods return 0 for success, 1 when there is no tag and 41
 * for a missing file.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

public class TagTests
{
    [Fact]
    public void Id3v1TagIsWrittenReadAndRemoved()
    {
        string file = Rig.Scratch("sine1k.mp3");
        long plain = new FileInfo(file).Length;
        using (Rig rig = new Rig())
        {
            Assert.Equal(0, rig.Player.Write_ID3_v1_tag(file, 7, "Title", "Artist", "Album", "1999", 17, "Comment"));
            // Writing the same tag twice must replace it rather than append, so the file grows by
            // only one 128-byte ID3v1 block.
            Assert.Equal(0, rig.Player.Write_ID3_v1_tag(file, 7, "Title", "Artist", "Album", "1999", 17, "Comment"));
            Assert.Equal(plain + 128, new FileInfo(file).Length);
            int track = 0, genre = 0;
            string title = "", artist = "", album = "", year = "", comment = "";
            Assert.Equal(0, rig.Player.Read_ID3_v1_tag(file, ref track, ref title, ref artist, ref album, ref year, ref genre, ref comment));
            Assert.Equal(new object[] { 7, "Title", "Artist", "Album", "1999", 17, "Comment" },
                new object[] { track, title, artist, album, year, genre, comment });

            Assert.Equal(0, rig.Player.Remove_ID3V1_tag(file));
            Assert.Equal(plain, new FileInfo(file).Length);
            // Once the tag is removed, reading returns 1 for no tag, and reading a missing file
            // gives 41.
            Assert.Equal(1, rig.Player.Read_ID3_v1_tag(file, ref track, ref title, ref artist, ref album, ref year, ref genre, ref comment));
            Assert.Equal(41, rig.Player.Read_ID3_v1_tag(file + ".missing", ref track, ref title, ref artist, ref album, ref year, ref genre, ref comment));
        }
    }

    /// <summary>
    /// Passes twelve empty strings by reference to the reader, returns them as it filled them in,
    /// and hands back its result code through out.
    /// </summary>
    static string[] ReadV2(Rig rig, string file, out int result)
    {
        string[] f = Enumerable.Repeat("", 12).ToArray();
        result = rig.Player.Read_ID3_v2_tag(file, ref f[0], ref f[1], ref f[2], ref f[3], ref f[4], ref f[5], ref f[6], ref f[7], ref f[8], ref f[9], ref f[10], ref f[11]);
        return f;
    }

    [Fact]
    public void Id3v2TagIsWrittenReadReplacedAndRemoved()
    {
        string file = Rig.Scratch("vbr_mono.mp3");
        byte[] audio = File.ReadAllBytes(file);
        // The title mixes an accented letter and the euro sign to check that non-ASCII text
        // survives the round trip.
        string[] first = { "3/12", "Título €", "Artist", "Album", "2024", "Rock", "A comment", "lame", "http://example.org/", "(c) me", "Original", "Composer" };
        using (Rig rig = new Rig())
        {
            int result;
            ReadV2(rig, file, out result);
            Assert.Equal(1, result);
            Assert.Equal(0, rig.Player.Write_ID3_v2_tag(file, first[0], first[1], first[2], first[3], first[4], first[5], first[6], first[7], first[8], first[9], first[10], first[11]));
            Assert.Equal(first, ReadV2(rig, file, out result));
            Assert.Equal(0, result);

            // A second write replaces the whole tag, so fields left empty must read back empty
            // rather than keep the earlier values.
            Assert.Equal(0, rig.Player.Write_ID3_v2_tag(file, "4", "Other", "", "", "", "", "", "", "", "", "", ""));
            Assert.Equal(new[] { "4", "Other", "", "", "", "", "", "", "", "", "", "" }, ReadV2(rig, file, out result));
            byte[] now = File.ReadAllBytes(file);
            // The ID3v2 size is four synchsafe bytes at offsets 6 to 9, 7 bits each; adding the
            // 10-byte header gives where the audio starts. For example, 0,0,2,1 gives 2<<7 | 1 =
            // 257, so the audio begins at 267.
            int tag = 10 + (now[6] << 21 | now[7] << 14 | now[8] << 7 | now[9]);
            Assert.Equal(audio, now.Skip(tag).ToArray());

            Assert.Equal(0, rig.Player.Remove_ID3V2_tag(file));
            // Removing the tag must leave exactly the original audio bytes.
            Assert.Equal(audio, File.ReadAllBytes(file));
        }
    }

    [Fact]
    public void GenreListIsRaisedOnceClearedThenOncePerIndex()
    {
        using (Rig rig = new Rig())
        {
            List<MP3NetLibrary.ID3v1GenreListEventArgs> list = new List<MP3NetLibrary.ID3v1GenreListEventArgs>();
            rig.Player.ID3v1GenreList += (s, e) => list.Add(e);
            rig.Player.Generate_ID3v1Genre();
            // One clearing event comes first, then one event per genre, 149 in all. Counting from
            // after the clear, Blues is at index 0, Rock at 17 and Synthpop at 147.
            Assert.Equal(150, list.Count);
            Assert.True(list[0].ClearFlag);
            Assert.All(list.Skip(1), e => Assert.False(e.ClearFlag));
            Assert.Equal("Blues", list[1].Genre);
            Assert.Equal("Rock", list[18].Genre);
            Assert.Equal("Synthpop", list[148].Genre);
        }
    }
}
