/*
 * Maps an action name to its action, matching Delete, Update and Create case-insensitively, so
 * that "update" gives Update. Any other text, including the default "NONE" and misspelled names,
 * gives None, which only reports warnings.
 */
namespace ProgrammeExport.SearchSetLinks.Action
{
  public static class Factory
  {
    public static IImport Instantiate(string actionName, ExporterGroup import) {
      if (string.Equals(actionName, Delete.CName, System.StringComparison.OrdinalIgnoreCase)) {
        return new Delete(import);
      }
      if (string.Equals(actionName, Update.CName, System.StringComparison.OrdinalIgnoreCase)) {
        return new Update(import);
      }
      if (string.Equals(actionName, Create.CName, System.StringComparison.OrdinalIgnoreCase)) {
        return new Create(import);
      }
      return new None(import);
    }
  }
}
