/*
 * Fixed-capacity circular byte buffer. A producer writes directly into Buffer at WriteIndex, up to
 * GetContiguousFreeSpace bytes, and then calls IncrementWriteIndex. A consumer reads from
 * ReadIndex and then calls IncrementReadIndex. Size is tracked separately, so equal indices can be
 * told apart as empty or full. Enumerating yields the stored bytes in order starting at ReadIndex
 * and wrapping at the end of the array.
 */
using QuaveVel.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace QuaveVel.VsCodeDebuggerAdapter
{
    internal class RingBuffer : IEnumerable<byte>
    {
        private volatile int readIndex;
        private volatile int writeIndex;
        private volatile int size;
        byte[] dataBuffer;
        int capacity;

        internal int ReadIndex
        {
            get { return this.readIndex; }
        }

        internal int WriteIndex
        {
            get { return this.writeIndex; }
        }

        internal int Size
        {
            get { return this.size; }
        }

        internal bool IsFull
        {
            get { return this.size == this.capacity; }
        }

        internal bool IsEmpty
        {
            get { return this.size == 0; }
        }

        internal byte[] Buffer
        {
            get { return this.dataBuffer; }
        }

        internal int Capacity
        {
            get { return this.capacity; }
        }

        /// <summary>
        /// cap must be above zero, since both indices are taken modulo capacity.
        /// </summary>
        internal RingBuffer(int cap)
        {
            this.dataBuffer = new byte[cap];
            this.capacity = cap;
        }

        /// <summary>
        /// Throws when count exceeds the stored bytes. With capacity 8, readIndex 6 and count 4,
        /// readIndex wraps to 2.
        /// </summary>
        internal void IncrementReadIndex(int count)
        {
            if (this.size - count < 0)
            {
                throw new Exception(ErrorStrings.DAPRingBufferUnderflow);
            }
            this.readIndex = (this.readIndex + count) % this.capacity;
            this.size -= count;
        }

        /// <summary>
        /// Throws when count exceeds the free bytes, so size never passes capacity.
        /// </summary>
        internal void IncrementWriteIndex(int count)
        {
            if (this.size + count > this.capacity)
            {
                throw new Exception(ErrorStrings.DAPRingBufferOverflow);
            }

            this.writeIndex = (this.writeIndex + count) % this.capacity;
            this.size += count;
        }

        /// <summary>
        /// When the data doesn't wrap, the free run goes from writeIndex to the array end: capacity
        /// 8, read 2, write 5 gives 3. Otherwise the free bytes sit between write and read: read 5,
        /// write 2, size 5 gives 3. Full gives 0.
        /// </summary>
        internal int GetContiguousFreeSpace()
        {
            if (this.readIndex <= this.writeIndex && !this.IsFull)
            {
                return this.capacity - this.writeIndex;
            }
            else
            {
                return this.capacity - this.size;
            }
        }

        public IEnumerator<byte> GetEnumerator()
        {
            return new RingBufferIterator(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Walks the live buffer and reads size on every step, so a concurrent change alters what
        /// it yields.
        /// </summary>
        internal class RingBufferIterator : IEnumerator<byte>
        {
            RingBuffer ringBuffer = null;
            int currentReadIndex;
            int readBytes;

            internal int ReadBytes
            {
                get { return readBytes; }
            }

            internal RingBufferIterator(RingBuffer rb)
            {
                this.ringBuffer = rb;
                Reset();
            }

            public byte Current
            {
                get
                {
                    return this.ringBuffer.dataBuffer[currentReadIndex];
                }
            }

            object IEnumerator.Current => this.Current;

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                // Stops once Size bytes have been yielded; an empty buffer yields nothing.
                if (this.readBytes == this.ringBuffer.size)
                {
                    return false;
                }
                else
                {
                    // Starting at readIndex - 1 makes the first step land on readIndex. With
                    // readIndex 0, -1 steps to 0, and index capacity-1 wraps to 0.
                    currentReadIndex = ++currentReadIndex % ringBuffer.capacity;
                    ++this.readBytes;
                    return true;
                }
            }

            public void Reset()
            {
                currentReadIndex = this.ringBuffer.readIndex - 1;
                this.readBytes = 0;
            }
        }
    }
}
