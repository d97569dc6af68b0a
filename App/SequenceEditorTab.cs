/*
 * Opens the sequence editor tab, or focuses it if it already exists.
 */
using WinDocky;

public class SequenceEditorTab {
    public static void Open () {
        TabContentManager.Instance.GetOrCreateContentInstanceAndFocus("675fa5ab-739c-4df2-89ab-7153b73066ac", out _);
    }
}
