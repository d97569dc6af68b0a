public abstract class KeyFrameList {
    /// <summary>
    /// Only Hour becomes Minute; other trims are left as they are.
    /// </summary>
    public void CorrectTrim() {
        if (Trim == DateTimeTrim.Hour)
            Trim = DateTimeTrim.Minute;
    }

    public DateTimeTrim Trim { get; protected set; } = DateTimeTrim.Hour;
}
