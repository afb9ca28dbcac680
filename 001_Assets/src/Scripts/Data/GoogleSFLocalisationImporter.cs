/*
 * Serialized importer asset that adds a sheet name and a count of non-language columns.
 */
using UnityEngine;

public class GoogleSFLocalisationImporter : GoogleSheetImporterBase
{
	public string localisationSheetName = string.Empty;
	public int numNonLangColumns = 3;
}
