/// <summary>
/// Marks a class the Google sheet importer can fill from one worksheet (GoogleWorksheetImporter.defaultWorksheetClass).
/// </summary>
public interface IGoogleWorksheet
{
}
