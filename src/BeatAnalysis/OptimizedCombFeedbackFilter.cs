/*
 * Feedback comb filter y[n] = b0·x[n] − am·y[n − m] on the NWaves IIR base, with only the first
 * and m-th denominator taps set. Process filters one sample at a time through the base delay line;
 * ApplyTo with the difference-equation method handles a whole signal, and Change alters both
 * coefficients for later calls.
 */
using System;
using System.Threading.Tasks;

using NWaves.Filters.Base;
using NWaves.Signals;

namespace BeatAnalysis
{
    public class OptimizedCombFeedbackFilter : IirFilter
    {
        readonly int _delay;

        public OptimizedCombFeedbackFilter(int m, double b0 = 1, double am = 0.6) :
            base(new float[1], new float[m + 1])
        {
            _a[0] = 1;
            _a[m] = (float)am;

            _b[0] = (float)b0;

            _delay = m;
        }

        public override float Process(float sample)
        {
            var b = _b[0];
            var a = _a[_delay];

            var output = b * sample - a * _delayLineA[_delayLineOffsetA];

            _delayLineA[_delayLineOffsetA] = output;

            // The offset cycles from _denominatorSize − 1 down to 1, so each slot read was written
            // that many calls earlier.
            if (--_delayLineOffsetA < 1)
            {
                _delayLineOffsetA = _denominatorSize - 1;
            }

            return output;
        }

        public override DiscreteSignal ApplyTo(DiscreteSignal signal, FilteringMethod method = FilteringMethod.DifferenceEquation)
        {
            if(method != FilteringMethod.DifferenceEquation)
            {
                return base.ApplyTo(signal, method);
            }

            var input = signal.Samples;
            var output = new float[input.Length];

            var b = _b[0];

            // The scaling makes the first m outputs equal b0 times the input, since they have no y[n - m].
            for (int i = 0; i < input.Length; i++)
            {
                output[i] = b * input[i];
            }

            var a = _a[_delay];

            var signalLength = signal.Length;
            // y[n] depends only on y[n − m], so samples sharing a remainder mod m form independent
            // chains, one per iteration.
            Parallel.For(0, _delay, index =>
            {
                // Chain length: 10 samples with m = 4 gives 3 for index 1 (samples 1, 5, 9); the
                // loop starts at 1 because the first sample is already b·x.
                int localIterations = (signalLength + _delay - 1 - index) / _delay;
                int n = _delay + index;
                int nMinus = index;
                for (int i = 1; i < localIterations; i++)
                {
                    output[n] = b * input[n] - a * output[nMinus];

                    n += _delay;
                    nMinus += _delay;
                }
            });

            return new DiscreteSignal(signal.SamplingRate, output, false);
        }

        public void Change(double b0, double am)
        {
            _b[0] = (float)b0;
            _a[_delay] = (float)am;
        }
    }
}
