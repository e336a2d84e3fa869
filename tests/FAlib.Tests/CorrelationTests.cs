/*
 * Exercises the correlation path on synthetic photon interval streams at a 24 MHz clock. Blinking
 * signals should correlate strongly at short lags and decay to about zero. A steadily rising rate
 * should leave a tail offset that detrending removes. Three photons should be too short for any
 * lag. The display range should follow the shown curves and fall back to defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FAlib;
using Xunit;

namespace FAlib.Tests
{
    public class CorrelationTests
    {
        const uint Clock = 24000000;

        // Photons every 'spacing' ticks during "on" periods of 0.5 to 1.5 ms, none in the
        // "off" periods of the same lengths, over the given seconds.
        static uint[] Blinking(double seconds, uint spacing, int seed)
        {
            Random random = new Random(seed);
            List<uint> intervals = new List<uint>();
            // Periods last 12000 to 36000 ticks, which is 0.5 to 1.5 ms at 24 MHz.
            ulong end = (ulong)(seconds * Clock), tick = 0, last = 0;
            bool on = true;
            while (tick < end)
            {
                ulong periodEnd = Math.Min(end, tick + (ulong)(random.Next(12000, 36000)));
                // Photons are added only in on periods. The first interval after an off period
                // includes the whole gap, because it counts from the last photon.
                for (; on && tick + spacing <= periodEnd; tick += spacing)
                {
                    intervals.Add((uint)(tick + spacing - last));
                    last = tick + spacing;
                }
                tick = periodEnd;
                on = !on;
            }
            return intervals.ToArray();
        }

        // Evenly spaced photons whose rate rises steadily from 'from' to 'to' photons per second.
        static uint[] Trend(double seconds, double from, double to)
        {
            List<uint> intervals = new List<uint>();
            for (double t = 0.0; t < seconds;)
            {
                double rate = from + (to - from) * t / seconds;
                intervals.Add((uint)(Clock / rate));
                // Time advances by the truncated interval actually stored, so the stream's total
                // ticks match t.
                t += (uint)(Clock / rate) / (double)Clock;
            }
            return intervals.ToArray();
        }

        /// <summary>
        /// Averages the last 10 lag points of a curve.
        /// </summary>
        static double Tail(double[] curve) => curve.Skip(curve.Length - 10).Average();

        [Fact]
        public void BlinkingChannelsCorrelate()
        {
            uint[] signal = Blinking(10.0, 480, 7);
            // Both channels get the same photons, so the cross curve equals the autocorrelation. A
            // spacing of 480 ticks gives 50 kHz while on.
            FADocument document = Documents.Photons(signal, (uint[])signal.Clone(), 10ul * Clock);
            document.m_nCorrelationFrequency = 10000;

            Assert.Equal(1, document.CorrelationBestCorrection());
            Assert.Equal(1, document.m_bProcessedFCS);
            Assert.InRange(document.m_nTrendCorrBestA, 0, (int)document.m_nEvalSteps - 1);
            Assert.InRange(document.m_nTrendCorrBestB, 0, (int)document.m_nEvalSteps - 1);
            Assert.Equal(89u, document.m_nCorrelationLength);
            Assert.Equal(100.0, document.m_rCorrelationLagTime[0]);
            foreach (double[] curve in new[] { document.m_rCorrelationValue1, document.m_rCorrelationValue2,
                    document.m_rCorrelationValueX })
            {
                // The signal is on about half the time, so the short-lag G is near 1.
                Assert.InRange(curve[0], 0.5, 1.5);
                Assert.InRange(Tail(curve), -0.05, 0.05);
            }
        }

        [Fact]
        public void DetrendingFlattensTheTail()
        {
            uint[] photons = Trend(20.0, 10000.0, 30000.0);
            double[] tails = new double[2];
            for (uint mode = 0; mode < 2; mode++)
            {
                FADocument document = Documents.Photons(photons, null, 20ul * Clock);
                document.m_nCorrelationFrequency = 2000;
                // Mode 0 runs without detrending and mode 1 sets detrend mode 2.
                document.m_nDetrendMode = 2 * mode;
                // Only one frequency is evaluated without detrending: the offset stays within it.
                document.m_nEvalOffset = 3 * (1 - mode);
                Assert.Equal(1, document.CorrelationBestCorrection());
                Assert.Null(document.m_rCorrelationValue2);
                Assert.Null(document.m_rCorrelationValueX);
                tails[mode] = Math.Abs(Tail(document.m_rCorrelationValue1));
            }
            Assert.True(tails[0] > 0.05);
            Assert.True(tails[1] < tails[0] / 5);
        }

        [Fact]
        public void TooShortMeasurementHasNoLag()
        {
            // Three photons 24 ticks apart give 72 ticks, far too short to leave a single lag.
            FADocument document = Documents.Photons(new uint[] { 24, 24, 24 }, null, 72);
            Assert.Equal(0, document.CorrelationBestCorrection());
            Assert.Equal(0, document.m_bProcessedFCS);
            Assert.Equal(0u, document.m_nCorrelationLength);
            Assert.Equal(document.m_rCorrelationLagMin, document.m_rCorrelationLagMax);
        }

        [Fact]
        public void CorrelationRangeCoversTheCurves()
        {
            uint[] signal = Blinking(2.0, 480, 3);
            FADocument document = Documents.Photons(signal, Blinking(2.0, 480, 4), 2ul * Clock);
            document.m_nCorrelationFrequency = 10000;
            document.CorrelationBestCorrection();
            document.DisplayCorrelationStatistics();
            double[] all = document.m_rCorrelationValue1.Concat(document.m_rCorrelationValue2)
                    .Concat(document.m_rCorrelationValueX).ToArray();
            Assert.Equal(all.Min(), document.m_rCorrelationRangeMin);
            Assert.Equal(all.Max(), document.m_rCorrelationRangeMax);

            // No displayed channel: the default range.
            document.m_nCorrelationDisplayChannelMode = 0;
            document.DisplayCorrelationStatistics();
            Assert.Equal(-0.1, document.m_rCorrelationRangeMin);
            Assert.Equal(0.1, document.m_rCorrelationRangeMax);

            // A flat negative curve: a range around its value.
            document.m_nCorrelationDisplayChannelMode = 1;
            Array.Fill(document.m_rCorrelationValue1, -0.5);
            document.DisplayCorrelationStatistics();
            Assert.True(document.m_rCorrelationRangeMin < -0.5 && -0.5 < document.m_rCorrelationRangeMax);
        }
    }
}
