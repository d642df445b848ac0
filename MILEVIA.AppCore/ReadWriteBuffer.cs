using System;

namespace MILEVIA.AppCore
{
    /// <summary>
    /// Byte buffer of fixed capacity: written at the end, read from the front.
    /// </summary>
    public class ReadWriteBuffer
    {
        private readonly byte[] data;
        private int start;

        public int Count { get; private set; }

        public ReadWriteBuffer(int capacity)
        {
            data = new byte[capacity];
        }

        /// <summary>
        /// The i-th unread byte.
        /// </summary>
        public byte this[int i]
        {
            get
            {
                if (i < 0 || i >= Count) throw new IndexOutOfRangeException();
                return data[(start + i) % data.Length];
            }
        }

        public void Write(byte[] bytes)
        {
            if (Count + bytes.Length > data.Length) throw new InvalidOperationException("Buffer full");
            for (int i = 0; i < bytes.Length; i++)
            {
                data[(start + Count + i) % data.Length] = bytes[i];
            }
            Count += bytes.Length;
        }

        /// <summary>
        /// The first n unread bytes; they are taken out unless keep is true.
        /// </summary>
        public byte[] Read(int n, bool keep)
        {
            n = Math.Min(n, Count);
            byte[] result = new byte[n];
            for (int i = 0; i < n; i++)
            {
                result[i] = data[(start + i) % data.Length];
            }
            if (!keep)
            {
                start = (start + n) % data.Length;
                Count -= n;
            }
            return result;
        }
    }
}
