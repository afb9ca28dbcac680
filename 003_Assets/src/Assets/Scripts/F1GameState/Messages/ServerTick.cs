/*
 * Unreliable per-tick snapshot holding race time, track wetness, temperature and one update per
 * listed car. A 32-bit mask records which car indices are present, so the updates carry no index
 * on the wire. Deserialize counts the mask's set bits to size the array and walks the bits from
 * lowest to highest to restore each index. The braking and skidding flags share bytes with fuel
 * and tyre condition through the top bit.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalnovia.Core.UDP;

namespace QuaroLia.Messages
{
    public class ServerTick : UDPUnreliableMessageBase
    {
        public ServerTick(CarTickUpdate[] tickUpdates, float raceTime, byte trackWetness, byte temperature)
        {
            // Null is rejected here because the mask loop below and Serialize both read the
            // array's length.
            if (tickUpdates == null) { throw new ArgumentNullException(); }
            RaceTime = raceTime;
            TickUpdates = tickUpdates;
            carIndiciesMask = 0;
            TrackWetness = trackWetness;
            Temperature = temperature;

            for (uint i = 0 ; i < TickUpdates.Length ; ++i)
            {
                // Sets one bit per car index: indices 0, 2 and 5 give 1 + 4 + 32 = 37.
                carIndiciesMask |= (uint)(1 << TickUpdates[i].index);
            }
        }

        public ServerTick(ByteArrayReader reader)
        {
            Deserialize(reader);
        }

        public float RaceTime;

        public byte TrackWetness;
        public byte Temperature;
        public CarTickUpdate[] TickUpdates;
        public uint carIndiciesMask;
        private const int BitMaskLastBit = 0x80;
        private const int BitMask7thBit = 0x40;
        private const int BitMask6thBit = 0x20;
        private const int BitMaskBits1to5 = 0x1f;
        private const int BitMaskAllButLastBit = 0x7f;

        public override int GetProtocolId()
        {
            return (int)Zalnovia.Core.UDP.ProtocolIds.QuaroLia;
        }

        public override int GetMessagePayloadType()
        {
            return (int)Zalnovia.Core.NetworkProtocols.QuaroLiaProtocol.MessageTypeEnum.SERVER_TICK;
        }

        public override void Serialize(List<byte> bytes)
        {
            bytes.AddRange(BitConverter.GetBytes(RaceTime));
            bytes.AddRange(BitConverter.GetBytes(carIndiciesMask));

            bytes.Add(TrackWetness);
            bytes.Add(Temperature);

            // Records go out in array order, while Deserialize assigns indices in ascending bit
            // order, so TickUpdates must be sorted by index for each record to land on the right
            // car.
            for (int i = 0 ; i < TickUpdates.Length ; ++i)
            {
                var t = TickUpdates[i];

                bytes.AddRange(BitConverter.GetBytes(t.SpanLine));
                bytes.Add(t.SpanDistance);
                bytes.AddRange(BitConverter.GetBytes(t.Steering));
                bytes.AddRange(BitConverter.GetBytes(t.Yaw));
                // Fuel and tyre condition must fit in 7 bits because the top bit carries the
                // braking or skidding flag. The |= also stores the combined value back into t.
                bytes.Add(t.Fuel |= (byte)(t.Braking ? BitMaskLastBit : 0 ));
                bytes.Add(t.TyreCondition |= (byte)(t.Skidding ? BitMaskLastBit : 0));
                bytes.AddRange(BitConverter.GetBytes(t.NextSpan));
            }
        }

        public override void Deserialize(ByteArrayReader reader)
        {
            RaceTime = reader.ReadFloat();
            carIndiciesMask = reader.ReadUInt32();
            TrackWetness = reader.ReadByte();
            Temperature = reader.ReadByte();
            // The array length equals the number of set bits in the mask, so a mask of 37 gives 3
            // updates.
            TickUpdates = new CarTickUpdate[ByteHelpers.Bitcount(carIndiciesMask)];

            int currentArrayIndex = 0;

            // Loops until every update is filled, with i as the car index being tested, so the bit
            // position sets each record's index.
            for (byte i = 0 ; currentArrayIndex < TickUpdates.Length ; ++i)
            {
                if ((carIndiciesMask & (1 << i)) > 0)
                {
                    TickUpdates[currentArrayIndex] = new CarTickUpdate();
                    TickUpdates[currentArrayIndex].index = i;
                    TickUpdates[currentArrayIndex].SpanLine = reader.ReadUInt16();
                    TickUpdates[currentArrayIndex].SpanDistance = reader.ReadByte();
                    TickUpdates[currentArrayIndex].Steering = reader.ReadFloat();
                    TickUpdates[currentArrayIndex].Yaw = reader.ReadFloat();
                    byte fuelBrake = reader.ReadByte();
                    TickUpdates[currentArrayIndex].Braking = (fuelBrake & BitMaskLastBit) > 0;
                    // 0x7F strips the flag bit, which leaves fuel in the range 0–127.
                    TickUpdates[currentArrayIndex].Fuel = (byte)(fuelBrake & BitMaskAllButLastBit);
                    byte TyreSkid= reader.ReadByte();
                    TickUpdates[currentArrayIndex].Skidding = (TyreSkid & BitMaskLastBit) > 0;
                    TickUpdates[currentArrayIndex].TyreCondition = (byte)(TyreSkid & BitMaskAllButLastBit);
                    TickUpdates[currentArrayIndex].NextSpan = (Int16)reader.ReadUInt16();
                    

                    currentArrayIndex++;
                }
            }
        }
    }
}
