/// <summary>
/// Exports or imports the programme, using the same two calls that IProgrammeController offers.
/// </summary>
public interface IProgrammeExportController
{
    void ExportProgramme();
    void ImportProgramme();
}
