using System.IO;

namespace MP3NetLibrary
{
    /// <summary>
    /// The engine that RSPMP3Net extracts and loads, embedded in this assembly as "MP3NetLibrary.rspov".
    /// </summary>
    internal class Resource1
    {
        internal static byte[] rspov
        {
            get
            {
                using (Stream s = typeof(Resource1).Assembly.GetManifestResourceStream("MP3NetLibrary.rspov"))
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
        }
    }
}
