using System.Drawing;

namespace MP3NetLibrary.Properties
{
    internal class Resources
    {
        /// <summary>
        /// The control's background: a blank placeholder, since the original art is not here.
        /// </summary>
        internal static Bitmap imagem
        {
            get { return new Bitmap(36, 36); }
        }
    }
}
