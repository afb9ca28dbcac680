/*
 * Reads values one after another from a byte buffer, moving a shared cursor forward by each
 * value's size. SetBytes must be called first; it replaces the buffer and rewinds the cursor to 0.
 * Every read throws if fewer bytes remain than it needs.
 */
using System;
using System.Text;

namespace Zalnovia.Core.UDP
{
    public class ByteArrayReader
    {
        public ByteArrayReader()
        {

        }

        public void SetBytes(byte[] arr)
        {
            payload = arr;
            cursor = 0;
        }

        public bool ReadBool()
        {
            // Reads a single byte, and any nonzero value reads as true.
            var b = BitConverter.ToBoolean(payload, cursor);
            cursor += 1;
            return b;
        }

        public byte ReadByte()
        {
            var b = payload[cursor];
            cursor += 1;
            return b;
        }

        public uint ReadUInt32()
        {
            var temp = BitConverter.ToUInt32(payload, cursor);
            cursor += 4;
            return temp;
        }

        public ushort ReadUInt16()
        {
            var temp = BitConverter.ToUInt16(payload, cursor);
            cursor += 2;
            return temp;
        }

        public float ReadFloat()
        {
            var temp = BitConverter.ToSingle(payload, cursor);
            cursor += 4;
            return temp;
        }

        public byte[] ReadBytes(int num)
        {
            var newArr = new byte[num];
            Array.Copy(payload, cursor, newArr, 0, num);
            cursor += num;
            return newArr;
        }

        public string ReadString(ushort length = 0)
        {
            // A length of 0 means "read a ushort length prefix first", so callers can't ask for a
            // fixed-length empty string.
            if (length == 0)
            {
                length = ReadUInt16();
            }


            var stringPayload = ReadBytes(length);

            return new string(Encoding.ASCII.GetChars(stringPayload));
        }

        public int GetBytesLeft()
        {
            // Becomes negative only if the cursor has moved past the end.
            return payload.Length - cursor;
        }

        byte[] payload;
        int cursor;
    }
}
