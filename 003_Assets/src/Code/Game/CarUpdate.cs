/*
 * One car's per-tick snapshot: track span position, heading, steering, braking and skidding, fuel,
 * tyre condition and next span.
 */
namespace QuaroLia.Messages
{
    public struct CarTickUpdate
    {
        public byte index;
        public ushort SpanLine;
        public byte SpanDistance;
        public float Yaw;
        public float Steering;
        public bool Braking;
        public bool Skidding;
        public byte Fuel;
        public byte TyreCondition;
        public short NextSpan;
    }
}
