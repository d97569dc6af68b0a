using System.Collections.Generic;

// note that any additional fields here will not be serialized
// when using a anonymous object instead of an AnnotationData object
public class AnnotationData {
    public string guid;
    public string title;
    public string description;
    public string updatedDate;
    public VBColor32 color;
    public float fontSize;

    public VbPosition anchorPos;
    public VbVector3 boardOffset;
    public bool isScreenspace;

    /// <summary>
    /// Readonly, so copies must fill this set rather than assign a new one.
    /// </summary>
    public readonly HashSet<int> taskIds = new();

    public AnnotationData CloneData() {
        AnnotationData clone = new() {
            guid = guid,
            title = title,
            description = description,
            updatedDate = updatedDate,
            color = color,
            fontSize = fontSize,
            anchorPos = anchorPos,
            boardOffset = boardOffset,
            isScreenspace = isScreenspace
        };
        // The clone gets its own set filled with the same ids. Later changes to either set don't
        // reach the other.
        clone.taskIds.UnionWith(taskIds);
        return clone;
    }
}
