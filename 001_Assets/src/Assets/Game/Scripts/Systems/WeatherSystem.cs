/*
 * Empty asset type for Weather data, creatable from the editor's asset menu.
 */
using UnityEngine;
using QuaroLia;

[CreateAssetMenu(menuName = "F1/Weather System")]
public class WeatherSystem : ExportableScriptableObject<Weather>
{

}
