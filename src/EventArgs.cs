/*
 * Defines sealed EventArgs subclasses that carry values to event handlers, each a set of public
 * fields copied once from its constructor arguments. No constructor checks or converts its inputs,
 * so nulls, negatives and any strings pass through unchanged, and handlers can overwrite the
 * fields since none is readonly. The first three types live in MP3NetLibrary; the rest are
 * declared after that namespace closes, so they sit in the global namespace.
 */
using System;
namespace MP3NetLibrary
{
    public sealed class ID3v1GenreListEventArgs : EventArgs
    {
        public bool ClearFlag;
        public string Genre;

        /// <summary>
        /// Parameter names match field names, so the this. prefix is what makes each assignment
        /// reach the field instead of the parameter.
        /// </summary>
        public ID3v1GenreListEventArgs(bool ClearFlag, string Genre)
        {
            this.ClearFlag = ClearFlag;
            this.Genre = Genre;
        }
    }

    public sealed class DebugInformationEventArgs : EventArgs
    {
        public string DebugString;

        public DebugInformationEventArgs(string DebugString)
        {
            this.DebugString = DebugString;
        }
    }

    public sealed class ProgressEventArgs : EventArgs
    {
        public int ProgressAsLong;
        public string ProgressAsString;
        /// <summary>
        /// The number and the string are stored side by side with no link enforced, so the string
        /// need not match the number.
        /// </summary>
        public ProgressEventArgs(int ProgressAsLong, string ProgressAsString)
        {
            this.ProgressAsLong = ProgressAsLong;
            this.ProgressAsString = ProgressAsString;
        }
    }
}

public sealed class ProgressMillisecondsEventArgs : EventArgs
{
    public int ProgressAsLongMilliseconds;
    public string ProgressAsString;
    public ProgressMillisecondsEventArgs(int ProgressAsLongMilliseconds, string ProgressAsString)
    {
        this.ProgressAsLongMilliseconds = ProgressAsLongMilliseconds;
        this.ProgressAsString = ProgressAsString;
    }
}

public sealed class PlayBackPositionEventArgs : EventArgs
{
    public int NewValue;
    public PlayBackPositionEventArgs(int NewValue)
    {
        this.NewValue = NewValue;
    }
}

public sealed class BufferizingEventArgs : EventArgs
{
    public int Status;
    public BufferizingEventArgs(int Status)
    {
        this.Status = Status;
    }
}

public sealed class MediaFileSettingsEventArgs : EventArgs
{
    public int Samplerate;
    public int Channels;
    public int Bitrate;
    public string Mpeg_Version;
    public string Mpeg_Layer;
    public string Mpeg_Mode;
    public bool Is_VBR;
    public bool IsUsingNormalization;
    public string NormalizationFactor;

    /// <summary>
    /// All nine arguments are positional and required; Mpeg_Version, Mpeg_Layer and Mpeg_Mode are
    /// all strings, so swapping two of them in a call still compiles.
    /// </summary>
    public MediaFileSettingsEventArgs(int Samplerate, int Channels, int Bitrate, string Mpeg_Version, string Mpeg_Layer, string Mpeg_Mode, bool Is_VBR, bool IsUsingNormalization, string NormalizationFactor)
    {
        this.Samplerate = Samplerate;
        this.Channels = Channels;
        this.Bitrate = Bitrate;
        this.Mpeg_Version = Mpeg_Version;
        this.Mpeg_Layer = Mpeg_Layer;
        this.Mpeg_Mode = Mpeg_Mode;
        this.Is_VBR = Is_VBR;
        this.IsUsingNormalization = IsUsingNormalization;
        this.NormalizationFactor = NormalizationFactor;
    }
}

public sealed class TimePositionEventArgs : EventArgs
{
    public int TimeAsSeconds;
    public string TimeAsString;
    public TimePositionEventArgs(int TimeAsSeconds, string TimeAsString)
    {
        this.TimeAsSeconds = TimeAsSeconds;
        this.TimeAsString = TimeAsString;
    }
}

/// <summary>
/// Differs from TimePositionEventArgs only in the unit of its int; each stores exactly the number
/// passed, with no conversion between seconds and milliseconds.
/// </summary>
public sealed class TimePositionMillisecondsEventArgs : EventArgs
{
    public int TimeAsMilliseconds;
    public string TimeAsString;
    public TimePositionMillisecondsEventArgs(int TimeAsMilliseconds, string TimeAsString)
    {
        this.TimeAsMilliseconds = TimeAsMilliseconds;
        this.TimeAsString = TimeAsString;
    }
}
