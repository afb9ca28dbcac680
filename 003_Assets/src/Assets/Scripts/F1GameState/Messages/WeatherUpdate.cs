/*
 * Reliable message carrying the time of the next weather change plus a three-entry weather
 * forecast and a three-entry temperature forecast. The sending constructor rejects forecast arrays
 * of any other length, and Deserialize always reads exactly three of each. The payload is
 * therefore a fixed 10 bytes: a 4-byte float, three weather bytes and three temperature bytes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class WeatherUpdate : UDPReliableMessageBase
    {
        public float NextChangeTime;
        public WeatherType[] Forecast;
        public byte[] TemperatureForecast;

        /// <summary>
        /// Shared by the constructor checks and Deserialize, so changing it changes the wire size
        /// on both ends.
        /// </summary>
        private const int k_ForecastLength = 3;

        public WeatherUpdate(float nextChangeTime, WeatherType[] forecast, byte[] temperatureForecast)
        {
            NextChangeTime = nextChangeTime;
            // Checked in the constructor because Serialize writes however many entries the arrays
            // hold, and the reader expects exactly three.
            if (forecast.Length != k_ForecastLength) { throw new ArgumentException(String.Format("Forecast must have length {0}", k_ForecastLength)); }
            Forecast = forecast;
            if (temperatureForecast.Length != k_ForecastLength) { throw new ArgumentException(String.Format("Temperature forecast must have length {0}", k_ForecastLength)); }
            TemperatureForecast = temperatureForecast;
        }

        public WeatherUpdate(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.WEATHER_UPDATE;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(NextChangeTime));
            for (int i = 0; i < Forecast.Length; ++i)
            {
                bytes.Add((byte)Forecast[i]);
            }
            for (int i = 0; i < TemperatureForecast.Length; ++i)
            {
                bytes.Add((byte)TemperatureForecast[i]);
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            NextChangeTime = reader.ReadFloat();

            Forecast = new WeatherType[k_ForecastLength];
            for (byte i = 0; i < k_ForecastLength; ++i)
            {
                // Each byte is cast to WeatherType without any range check.
                Forecast[i] = (WeatherType)reader.ReadByte();
            }

            TemperatureForecast = new byte[k_ForecastLength];
            for (byte i = 0; i < k_ForecastLength; ++i)
            {
                TemperatureForecast[i] = reader.ReadByte();
            }
        }
    }
}
