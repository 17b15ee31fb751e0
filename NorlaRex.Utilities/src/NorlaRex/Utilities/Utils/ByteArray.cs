/*
 * Collects bytes appended one by one and reads them back by position, keeping the count given at
 * construction separately.
 */
using System.Collections.Generic;

namespace NorlaRex.Utilities.Utils
{
    public class ByteArray
    {
        protected List<byte> Data;
        private int _count;

        public int Count
        {
            get { return _count; }
            set { _count = value; }
        }

        public ByteArray(int count)
        {
            // Count neither sizes nor limits the list, and adding bytes leaves it unchanged.
            Count = count;
            Data = new List<byte>();
        }

        public void AddData(byte v)
        {
            Data.Add(v);
        }

        public byte GetData(int index)
        {
            return Data[index];
        }
    }
}
