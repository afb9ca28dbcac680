using QuaroLia;
using UnityEngine;

/// <summary>
/// A weather forecast icon, coloured by the palette.
/// </summary>
public class UIWeatherIndicator : MonoBehaviour
{
    [SerializeField]
    private ZalnoviaImage m_icon;

    private WeatherType m_weather;

    public WeatherType Weather
    {
        get { return m_weather; }
        set
        {
            m_weather = value;
            if (m_icon != null && ZalnoviaSingleton<Game>.Exists)
            {
                Game.Palette.SetWeather(m_icon, value);
            }
        }
    }
}
