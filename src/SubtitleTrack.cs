/*
 * Reads a SubRip-style subtitle file into a list of cues sorted by cue number. The text is split
 * into blocks at blank lines. A block is kept only if it has at least three lines, an integer
 * first line, and a second line of two parseable times joined by " --> ". Malformed blocks are
 * skipped silently, so a file with no valid block yields an empty list.
 */
using System;
using System.IO;
using System.Text;

using System.Collections.Generic;

using UnityEngine;

public class SubtitleTrack {
    public SystemLanguage Language { get; private set; }
    public List<SubtitleLine> Lines { get; private set; }

    public static SubtitleTrack ParseSubtitleFile(string fullpath, SystemLanguage language) {

        SubtitleTrack s = new SubtitleTrack();

        s.Language = language;
        s.Lines = new List<SubtitleLine>();

        Encoding encoding = Encoding.UTF8;

        // Windows line endings become "\n" first, so a file splits into blocks on any platform.
        string text = File.ReadAllText(fullpath.Replace("file://", string.Empty), encoding).Replace("\r\n", "\n");
        string[] blocks = text.Split(new string[] { "\n\n" }, System.StringSplitOptions.RemoveEmptyEntries);

        foreach (string block in blocks) {

            string[] lines = block.Split(new string[] { "\n" }, System.StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length < 3)
                continue;

            int lineNumber;
            if (!int.TryParse(lines[0], out lineNumber))
                continue;

            string[] times = lines[1].Split(new string[] { " --> " }, System.StringSplitOptions.RemoveEmptyEntries);

            if (times.Length != 2)
                continue;

            long startMilliseconds;
            if (!TryParseMilliseconds(times[0], out startMilliseconds))
                continue;

            long endMilliseconds;
            if (!TryParseMilliseconds(times[1], out endMilliseconds))
                continue;

            string textLine = string.Empty;

            // Each text line, the last included, is followed by Environment.NewLine, so Text keeps
            // a trailing line break.
            for (int i = 2; i < lines.Length; i++) {
                textLine += lines[i] + System.Environment.NewLine;
            }

            SubtitleLine subtitleLine = new SubtitleLine();
            subtitleLine.LineNumber = lineNumber;
            subtitleLine.StartMillisec = startMilliseconds;
            subtitleLine.EndMillisec = endMilliseconds;
            subtitleLine.Text = textLine;

            s.Lines.Add(subtitleLine);
        }

        // Sorting uses SubtitleLine.CompareTo, so the order follows cue numbers, not start times.
        s.Lines.Sort();
        return s;
    }

    /// <summary>
    /// Expects fixed positions "hh:mm:ss,ttt"; a shorter string returns false.
    /// </summary>
    static bool TryParseMilliseconds(string s, out long t) { // hh:mm:ss,ttt
        t = 0;
        if (s.Length < 12)
            return false;

        string strHours = s.Substring(0, 2);
        string strMinutes = s.Substring(3, 2);
        string strSeconds = s.Substring(6, 2);
        string strMilliseconds = s.Substring(9, 3);

        int hours;
        if (!int.TryParse(strHours, out hours))
            return false;
        int minutes;
        if (!int.TryParse(strMinutes, out minutes))
            return false;
        int seconds;
        if (!int.TryParse(strSeconds, out seconds))
            return false;
        int milliseconds;
        if (!int.TryParse(strMilliseconds, out milliseconds))
            return false;

        // "00:01:02,500" gives ((0 * 60 + 1) * 60 + 2) * 1000 + 500 = 62500; the separator
        // characters are not checked.
        t = (((((hours * 60) + minutes) * 60) + seconds) * 1000) + milliseconds;

        return true;
    }
}
