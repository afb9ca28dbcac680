/// <summary>
/// Marks a class the Google sheet importer can fill from a whole spreadsheet (GoogleWorksheetImporter.spreadsheetClass).
/// </summary>
public interface IGoogleSheetRoot
{
}
