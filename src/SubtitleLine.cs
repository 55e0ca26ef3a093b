/*
 * Holds one subtitle cue's number, start and end in milliseconds, and text; instances sort by cue
 * number, with null ordered first.
 */
using System;

using UnityEngine;

public class SubtitleLine : System.IComparable<SubtitleLine> {
    public int LineNumber { get; internal set; }

    public long StartMillisec { get; internal set; }
    public long EndMillisec { get; internal set; }

    public string Text { get; internal set; }

    public int CompareTo(SubtitleLine other) {
    
        if (other == null) {
            return 1;
        }
        return LineNumber.CompareTo(other.LineNumber);
    }

}
