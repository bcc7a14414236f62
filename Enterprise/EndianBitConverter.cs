/*
 * Converts integers to and from byte arrays in a fixed byte order whatever the machine's order is.
 * Instances come only from the two factory methods, which set swap when the requested order
 * differs from BitConverter.IsLittleEndian. Each conversion reverses the value's bytes when swap
 * is set and delegates to BitConverter.
 */
namespace Enterprise
{
    using System;

    public class EndianBitConverter
    {
        /// <summary>
        /// True when the target byte order differs from the machine's order.
        /// </summary>
        bool swap;

        public static EndianBitConverter CreateForLittleEndian()
        {
            return new EndianBitConverter(!BitConverter.IsLittleEndian);
        }

        public static EndianBitConverter CreateForBigEndian()
        {
            return new EndianBitConverter(BitConverter.IsLittleEndian);
        }

        private EndianBitConverter(bool swapBytes)
        {
            this.swap = swapBytes;
        }

        public Int16 ToInt16(byte[] data)
        {
            return this.ToInt16(data, 0);
        }

        public Int16 ToInt16(byte[] data, int offset)
        {
            byte[] tempData;

            if (this.swap)
            {
                // The clone keeps the caller's array unchanged; only the 2 bytes at offset are
                // reversed. For example, a big-endian converter on a little-endian machine reads
                // 0x01 0x02 as 258.
                tempData = (byte[])data.Clone();
                /* Note lack of length validation */
                Array.Reverse(tempData, offset, 2);
            }
            else
            {
                // Without a swap, the caller's array is read in place.
                tempData = data;
            }

            return BitConverter.ToInt16(tempData, offset);
        }

        public byte[] GetBytes(Int32 value)
        {
            byte[] tempData = BitConverter.GetBytes(value);
            byte[] returnData;
            if (this.swap)
            {
                returnData = (byte[])tempData.Clone();
                // For example, a big-endian converter on a little-endian machine turns 1 into 00
                // 00 00 01.
                Array.Reverse(returnData, 0, 4);
            }
            else
            {
                returnData = tempData;
            }
            return returnData;
        }

        public Int32 ToInt32(byte[] data)
        {
            return this.ToInt32(data, 0);
        }

        public Int32 ToInt32(byte[] data, int offset)
        {
            byte[] tempData;
            if (this.swap)
            {
                // The same approach as ToInt16, with 4 bytes reversed starting at offset.
                tempData = (byte[])data.Clone();
                /* Note lack of length validation */
                Array.Reverse(tempData, offset, 4);
            }
            else
            {
                tempData = data;
            }

            return BitConverter.ToInt32(tempData, offset);
        }

        public Int64 ToInt64(byte[] data)
        {
            return this.ToInt64(data, 0);
        }

        public Int64 ToInt64(byte[] data, int offset)
        {
            byte[] tempData;
            if (this.swap)
            {
                // The same approach as ToInt16, with 8 bytes reversed starting at offset.
                tempData = (byte[])data.Clone();
                /* Note lack of length validation */
                Array.Reverse(tempData, offset, 8);
            }
            else
            {
                tempData = data;
            }
            return BitConverter.ToInt64(tempData, offset);
        }
    }
}
