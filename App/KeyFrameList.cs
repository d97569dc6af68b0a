public abstract partial class KeyFrameList {
    /// <summary>
    /// Downgrades an Hour trim to Minute. Other trims are left as they are.
    /// </summary>
    public void CorrectTrim() {
        if (Trim == DateTimeTrim.Hour)
            Trim = DateTimeTrim.Minute;
    }

    /// <summary>
    /// Not serialized, so it keeps the Hour default until set or corrected.
    /// </summary>
    [Newtonsoft.Json.JsonIgnore]
    public DateTimeTrim Trim { get; protected set; } = DateTimeTrim.Hour;
}
