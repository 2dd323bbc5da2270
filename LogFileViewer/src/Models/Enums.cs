/*
 * Declares option sets: a bit-flag run mode, plus plain enums for step time units, visibility,
 * ignore handling and graph tolerance and mode, several carrying Description text.
 */
using System;
using System.ComponentModel;

namespace LogFileViewer.Models
{
    /// <summary>
    /// Each member is a distinct bit, so modes combine with bitwise OR; e.g. Automatic | Clean is
    /// 0x0005, and None (0) means no bit is set.
    /// </summary>
    [Flags]
    public enum RunMode
    {
        None = 0x0000,
        Automatic = 0x0001,
        Manual= 0x0002,
        Clean= 0x0004,
        MassFlow = 0x0008,
        Leak =  0x0010,
        Signal = 0x0020,
        Etch = 0x0040,
        PumpToBase = 0x0080,
        Log = 0x0100,
        Interlock = 0x0200,
        InterlockFrom = 0x0400,
        GemSec = 0x0800,
        Interface = 0x1000,
        BaseOnly = 0x2000,
        WaterFlush = 0x4000,
    }

    public enum StepTimeUnit
    {
        /// <summary>
        /// Description attributes carry display text that can differ from the member names.
        /// </summary>
        [Description("Milliseconds")]
        Milliseconds,
        [Description("hundredth-secs")]
        HundredthsSec,
        [Description("secs")]
        Secs
    }

    public enum VisibilityOptions
    {
        Hide,
        Show,
        Auto
    }

    public enum IgnoreMode
    {
        DontIgnore,
        IgnoreToStart,
        IgnoreThisIgnoreToStart
    }

    public enum GraphToleranceEnum
    {
        [Description("None")]
        NoTolerances,
        [Description("Lines")]
        ToleranceLines,
        [Description("Band")]
        ToleranceBand
    }

    public enum GraphModeEnum
    {
        [Description("Only MV")]
        OnlyMV,
        [Description("MV and SV")]
        MVAndSV,
        [Description("SV - MV")]
        DiffSVMV,
        [Description("MV Derivative")]
        Derivative
    }
}
