/*
 * Declares plain data holders in MP3NetLibrary with public mutable fields and no constructors;
 * every field starts at its type default except StatusValue, which starts as an empty string
 * rather than null.
 */
namespace MP3NetLibrary
{
    public class ErrorCodeEvent
    {
        public int ErrorNumber;
        public string ErrorDescription;
    }

    public class StatusEvent
    {
        public string StatusValue = "";
    }

    public class SpectrumAnalyzerEvent
    {
        public int f60;
        public int f170;
        public int f310;
        public int f600;
        public int f1000;
        public int f3000;
        public int f6000;
        public int f12000;
        public int f14000;
        public int f16000;
        public int peak;
    }

    public class PeakLevelEvent
    {
        public int LeftChannel;
        public int RightChannel;
    }
}
