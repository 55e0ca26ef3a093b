public class SubtitlePlayer {
    public SubtitlePlayer(SubtitleTrack st) {
        mSubtitleTrack = st;
        lineCount = st.Lines.Count;
        // Reset indexes Lines[0], so an empty track throws here.
        Reset();
    }

    public SubtitleTrack mSubtitleTrack { get; private set; }

    public string GetCurrentText(long elapsedMilliseconds) {
        // Moves on once the current cue's end has passed, shown or not, so cues play in list order
        // and a jump past a whole cue does not hold back the later ones.
        if (lineIndex < lineCount && elapsedMilliseconds > mSubtitleTrack.Lines[lineIndex].EndMillisec) {
            currentText = null;
            lineIndex++;
        }
        if (lineIndex >= lineCount) // we finished view all the text
            return null;

        // The start is exclusive: at exactly StartMillisec nothing is shown yet.
        if (elapsedMilliseconds > mSubtitleTrack.Lines[lineIndex].StartMillisec && elapsedMilliseconds <= mSubtitleTrack.Lines[lineIndex].EndMillisec) {
            currentText = mSubtitleTrack.Lines[lineIndex].Text;

            return currentText;
        }
        return null;
    }

    public void Reset() {
        lineIndex = 0;
        currentText = mSubtitleTrack.Lines[lineIndex].Text;
    }

    int lineIndex = 0;
    string currentText = null;

    int lineCount = 0;
}
