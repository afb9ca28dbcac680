/*
 * Importer asset, creatable from the Create menu, that lists sheet names and worksheets to skip,
 * plus two type pickers that LimitToTypeList restricts to IGoogleSheetRoot and IGoogleWorksheet
 * and their derived types.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Google/Worksheet Importer")]
public class GoogleWorksheetImporter : GoogleSheetImporterBase
{
	public string[] googleSheetNames;
	public string[] ignoreWorksheets;
	[LimitToTypeList(LimitToTypeListOptions.SpecifiedAndDerived, new System.Type[] { typeof(IGoogleSheetRoot) })]
	public SerializableType spreadsheetClass;
	[LimitToTypeList(LimitToTypeListOptions.SpecifiedAndDerived, new System.Type[] { typeof(IGoogleWorksheet) })]
	public SerializableType defaultWorksheetClass;
	public bool saveToResources = true;
}
