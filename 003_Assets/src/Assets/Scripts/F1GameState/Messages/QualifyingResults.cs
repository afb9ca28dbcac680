/*
 * Reliable message reporting qualifying results: weather, temperature, four alternate-tyre runs
 * and a variable-length list of lap times. Serialize writes weather and temperature as bytes, then
 * each run as a tyre byte plus a 4-byte float, then every lap time as a 4-byte float with no
 * count. Deserialize reads in the same order and works out the lap count from the bytes that
 * remain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.UDP;
using Zalnovia.Core.NetworkProtocols;

namespace QuaroLia.Messages
{
    public class QualifyingResults : UDPReliableMessageBase
    {
        public WeatherType Weather;
        public byte Temperature;
        public float[] LapTimes;
        /// <summary>
        /// Deserialize always rebuilds this as exactly four runs, so a sender must supply four, or
        /// the reader will read run bytes as lap times.
        /// </summary>
        public QualifyingRun[] AltTyreRuns = new QualifyingRun[4];

        // Constructors

        public QualifyingResults(WeatherType weather, byte temperature, float[] laptimes, QualifyingRun[] altTyreRuns)
        {
            Weather = weather;
            Temperature = temperature;
            LapTimes = laptimes;
            AltTyreRuns = altTyreRuns;
        }

        public QualifyingResults(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public override int GetMessagePayloadType()
        {
            return (int)QuaroLiaProtocol.MessageTypeEnum.QUALIFYING_RESULTS;
        }

        public override int GetProtocolId()
        {
            return (int)ProtocolIds.QuaroLia;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.Add((byte)Weather);
            bytes.Add(Temperature);
            foreach (var run in AltTyreRuns)
            {
                bytes.Add((byte)run.Tyres);
                bytes.AddRange(BitConverter.GetBytes(run.Time));
            }
            foreach (float laptime in LapTimes)
                bytes.AddRange(BitConverter.GetBytes(laptime));
        }

        // Fields must be deserialized in this order!
        public override void Deserialize(ByteArrayReader reader)
        {
            Weather = (WeatherType)reader.ReadByte( );
            Temperature = reader.ReadByte( );
            AltTyreRuns = new QualifyingRun[4];
            for (int i = 0; i < 4; ++i)
            {
                ETyreType tyre = (ETyreType)reader.ReadByte( );
                float time = reader.ReadFloat( );
                AltTyreRuns[i] = new QualifyingRun(tyre, time);
            }
            
            // No lap count is sent, so it comes from the remaining bytes: with 12 bytes left, 12 /
            // 4 gives 3 lap times. This only works while lap times stay the last field.
            int laptime_num = reader.GetBytesLeft( ) / 4;
            LapTimes = new float[laptime_num];
            for (int i = 0; i < laptime_num; ++i)
                LapTimes[i] = reader.ReadFloat( );
        }
    }
}
