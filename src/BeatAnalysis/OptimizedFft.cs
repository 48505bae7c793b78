using System;

namespace BeatAnalysis
{
    /// <summary>
    /// Radix-2 FFT of real input read straight from a region of a larger array, so the caller
    /// needs no per-window copy. Twiddle factors and the bit-reversal order are computed once, and
    /// one instance (with its buffers) is meant for one thread.
    /// </summary>
    public class OptimizedFft
    {
        readonly int _size;
        readonly float[] _cos;
        readonly float[] _sin;
        readonly int[] _bitReversed;

        public OptimizedFft(int size)
        {
            if (size < 1 || (size & (size - 1)) != 0)
            {
                throw new ArgumentException("The FFT size must be a power of two.", nameof(size));
            }

            _size = size;

            _cos = new float[size / 2];
            _sin = new float[size / 2];
            for (int k = 0; k < size / 2; k++)
            {
                double angle = -2 * Math.PI * k / size;
                _cos[k] = (float)Math.Cos(angle);
                _sin[k] = (float)Math.Sin(angle);
            }

            int bits = 0;
            while ((1 << bits) < size)
            {
                bits++;
            }

            _bitReversed = new int[size];
            for (int i = 0; i < size; i++)
            {
                int reversed = 0;
                for (int b = 0; b < bits; b++)
                {
                    reversed |= ((i >> b) & 1) << (bits - 1 - b);
                }
                _bitReversed[i] = reversed;
            }
        }

        public int Size => _size;

        /// <summary>
        /// Transforms input[start .. start + count) as real samples. The region is first copied
        /// into realBuffer (size long; zero-padded when count is shorter), then the spectrum is
        /// written to re and im, all size bins.
        /// </summary>
        public void Direct(float[] input, int start, int count, float[] realBuffer, float[] re, float[] im)
        {
            int available = Math.Max(0, Math.Min(Math.Min(count, _size), input.Length - start));
            Array.Copy(input, start, realBuffer, 0, available);
            Array.Clear(realBuffer, available, _size - available);

            for (int i = 0; i < _size; i++)
            {
                re[_bitReversed[i]] = realBuffer[i];
                im[i] = 0;
            }

            for (int length = 2; length <= _size; length <<= 1)
            {
                int half = length / 2;
                int twiddleStep = _size / length;
                for (int blockStart = 0; blockStart < _size; blockStart += length)
                {
                    for (int j = 0; j < half; j++)
                    {
                        float wr = _cos[j * twiddleStep];
                        float wi = _sin[j * twiddleStep];

                        int even = blockStart + j;
                        int odd = even + half;

                        float tr = re[odd] * wr - im[odd] * wi;
                        float ti = re[odd] * wi + im[odd] * wr;

                        re[odd] = re[even] - tr;
                        im[odd] = im[even] - ti;
                        re[even] += tr;
                        im[even] += ti;
                    }
                }
            }
        }
    }
}
