using System;
using NWaves.Windows;

namespace NWaves.Transforms
{
    /// <summary>
    /// Short-time Fourier transform beside NWaves' Stft, made for the beat analysis: it reads a
    /// region of a larger array without copying it, and keeps only the lowest bins that the caller
    /// asks for. Like Stft.Direct it gives each frame's real and imaginary parts; the beat analysis
    /// takes each pair as a 2D vector and derives magnitude and phase from it. One instance (with
    /// its buffers) is meant for one thread.
    /// </summary>
    public class OptimizedStft
    {
        readonly int _windowSize;
        readonly int _hopSize;
        readonly float[] _windowSamples;
        readonly RealFft _fft;
        readonly float[] _block;
        readonly float[] _re;
        readonly float[] _im;

        public OptimizedStft(int windowSize, int hopSize, WindowType window)
        {
            _windowSize = windowSize;
            _hopSize = hopSize;
            _windowSamples = Window.OfType(window, windowSize);
            _fft = new RealFft(windowSize);
            _block = new float[windowSize];
            _re = new float[windowSize];
            _im = new float[windowSize];
        }

        /// <summary>
        /// One frame per hop, starting at the first sample of the region; only whole windows are
        /// transformed, so a region shorter than the window gives no frame. Each frame holds the
        /// real and imaginary parts of bins 0 .. usedBins - 1 of the windowed block; usedBins is
        /// capped at the windowSize / 2 + 1 bins a real signal has.
        /// </summary>
        public (float[] re, float[] im)[] Direct(ArraySegment<float> input, int usedBins)
        {
            int bins = Math.Max(0, Math.Min(usedBins, _windowSize / 2 + 1));
            int frames = input.Count < _windowSize ? 0 : (input.Count - _windowSize) / _hopSize + 1;

            var result = new (float[] re, float[] im)[frames];
            float[] samples = input.Array;

            for (int frame = 0; frame < frames; frame++)
            {
                int start = input.Offset + frame * _hopSize;
                for (int i = 0; i < _windowSize; i++)
                {
                    _block[i] = samples[start + i] * _windowSamples[i];
                }

                _fft.Direct(_block, _re, _im);

                float[] re = new float[bins];
                float[] im = new float[bins];
                Array.Copy(_re, re, bins);
                Array.Copy(_im, im, bins);

                result[frame] = (re, im);
            }

            return result;
        }
    }
}
