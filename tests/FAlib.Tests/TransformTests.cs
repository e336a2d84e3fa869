/*
 * Checks the raw-data transforms of FADocument on small synthetic recordings: cutting a selected
 * span, dropping one channel, turning photon intervals into binned counts, and removing count
 * spikes. Photon data are given as tick intervals at the default 24 MHz clock and time data as
 * per-bin counts. Each test reads the document's stream, length, mode and duration fields after
 * the call to confirm what was cut or kept.
 */
using System;
using System.Linq;
using FAlib;
using Xunit;

namespace FAlib.Tests
{
    public class TransformTests
    {
        // Tick intervals of photons at the given cumulative ticks.
        static uint[] Intervals(ulong[] ticks)
        {
            // Sorting lets steady and burst photons interleave; the first interval counts from
            // tick 0, so ticks 2400 and 4800 give 2400, 2400.
            ulong[] sorted = ticks.OrderBy(t => t).ToArray();
            return sorted.Select((t, i) => (uint)(t - (i == 0 ? 0 : sorted[i - 1]))).ToArray();
        }

        // A photon every 2400 ticks (10 kHz) for 2 s, with 500 extra photons at 100 kHz from 1 s on.
        static uint[] SteadyWithBurst(int burst)
        {
            // Every tenth burst photon lands on a steady photon's tick, since 10 × 240 = 2400, and
            // so gives a zero interval; 20000 × 2400 is the 48,000,000-tick total the steady case
            // expects.
            return Intervals(Enumerable.Range(1, 20000).Select(k => (ulong)k * 2400)
                    .Concat(Enumerable.Range(0, burst).Select(j => 24000000ul + (ulong)j * 240)).ToArray());
        }

        [Fact]
        public void DeleteSelectedRemovesTheSpan()
        {
            uint[] counts = Enumerable.Range(0, 1000).Select(i => (uint)(i % 7)).ToArray();
            FADocument time = Documents.Imported(1, counts);
            // The two fractions bound the cut in either order: 0.5 and 0.2 drop bins 200 to 499,
            // and the 700 bins left at 24 ticks each give the duration.
            time.OnTransformrawdataDeleteselected(0.5, 0.2);
            Assert.Equal(counts.Take(200).Concat(counts.Skip(500)), time.m_nStreamTM1);
            Assert.Equal(700ul * 24, time.m_nDuration);

            // Photons every 240 ticks; the span from tick 60000 to 120000 is cut.
            FADocument photons = Documents.Imported(0, Enumerable.Repeat(240u, 1000).ToArray());
            photons.OnTransformrawdataDeleteselected(0.25, 0.5);
            Assert.Equal(180000ul, photons.m_nDuration);
            // 751 is 1000 minus the 249 photons strictly between the cut ends, and the remaining
            // intervals still add up to 240000 − 60000 ticks.
            Assert.Equal(751ul, photons.m_nStreamLengthPM1);
            Assert.Equal(180000ul, photons.m_nStreamPM1.Aggregate(0ul, (sum, t) => sum + t));
        }

        [Fact]
        public void DeleteChannelsKeepsTheOther()
        {
            uint[] pairs = { 1, 2, 3, 4, 5, 6 };
            FADocument first = Documents.Imported(2, pairs);
            // Imported pairs alternate channel 1 and channel 2, so index 0 removes channel 1,
            // leaves 2, 4, 6, and sets both modes to the remaining channel.
            first.OnTransformrawdataDeletechannels(0);
            Assert.Equal(2u, first.m_nChannelMode);
            Assert.Equal(2u, first.m_nCorrelationChannelMode);
            Assert.Null(first.m_nStreamTM1);
            Assert.Equal(new uint[] { 2, 4, 6 }, first.m_nStreamTM2);

            FADocument second = Documents.Imported(2, pairs);
            second.OnTransformrawdataDeletechannels(1);
            Assert.Equal(1u, second.m_nChannelMode);
            Assert.Equal(1u, second.m_nCorrelationChannelMode);
            Assert.Null(second.m_nStreamTM2);
            Assert.Equal(new uint[] { 1, 3, 5 }, second.m_nStreamTM1);
        }

        [Fact]
        public void PhotonToTimeCountsPerBin()
        {
            // Photons at ticks 10, 30, 60, 100, 101, 130 of 144; a bin is 24 ticks. The last bin
            // repeats the one before it.
            uint[] intervals = { 10, 20, 30, 40, 1, 29 };
            FADocument document = Documents.Photons(intervals, null, 144);
            // At 1 MHz a bin is 24 ticks, so 144 ticks give 6 bins; photons fall in bins 0, 1, 2,
            // 4, 4, 5, and bin 5 then takes bin 4's count of 2. Mode 0 keeps the photon stream and
            // the sampling mode.
            Assert.Equal(1, document.OnTransformrawdataPhotontotimemode(1000000, 0, 0.0, 1.0));
            Assert.Equal(new uint[] { 1, 1, 1, 0, 2, 2 }, document.m_nStreamTM1);
            Assert.Equal(0u, document.m_nSamplingMode);
            Assert.Equal(intervals, document.m_nStreamPM1);

            // At 500 kHz a bin is 48 ticks: ticks 10 and 30 give 2, tick 60 gives 1, and the third
            // bin copies the second instead of its own 3. Mode 1 switches to time mode and drops
            // the photon intervals.
            Assert.Equal(1, document.OnTransformrawdataPhotontotimemode(500000, 1, 0.0, 1.0));
            Assert.Equal(new uint[] { 2, 1, 1 }, document.m_nStreamTM1);
            Assert.Equal(1u, document.m_nSamplingMode);
            Assert.Equal(500000u, document.m_nSamplingFrequency);
            Assert.Null(document.m_nStreamPM1);

            // Photons all inside the first bin, and an empty channel 2.
            FADocument early = Documents.Photons(new uint[] { 1, 2, 3 }, new uint[0], 240);
            // Ticks 1, 3 and 6 all fall in the first of ten bins; the empty channel still gets ten
            // zero bins.
            Assert.Equal(1, early.OnTransformrawdataPhotontotimemode(1000000, 1, 0.0, 1.0));
            Assert.Equal(new uint[] { 3, 0, 0, 0, 0, 0, 0, 0, 0, 0 }, early.m_nStreamTM1);
            Assert.Equal(new uint[10], early.m_nStreamTM2);
        }

        [Fact]
        public void RebinKeepsEveryPhoton()
        {
            uint[] pairs = Enumerable.Range(0, 2000).Select(i => (uint)(i % 2 + 1)).ToArray();
            FADocument document = Documents.Imported(2, pairs);
            // Each channel holds 1000 bins of 24 ticks with 1 or 2 counts; 100 kHz sums ten of
            // them per bin, giving 10 and 20.
            Assert.Equal(1, document.OnTransformrawdataPhotontotimemode(100000, 1, 0.0, 1.0));
            Assert.Equal(100ul, document.m_nStreamLengthTM1);
            Assert.True(document.m_nStreamTM1.All(n => n == 10));
            Assert.True(document.m_nStreamTM2.All(n => n == 20));

            // With channel 1 deleted the rebin is sized from channel 2.
            document.OnTransformrawdataDeletechannels(0);
            Assert.Equal(1, document.OnTransformrawdataPhotontotimemode(10000, 1, 0.0, 1.0));
            // Channel 2's 100 bins of 20 sum, ten at a time, to ten 10 kHz bins of 200.
            Assert.Equal(new uint[] { 200, 200, 200, 200, 200, 200, 200, 200, 200, 200 }, document.m_nStreamTM2);
        }

        [Fact]
        public void RemoveSpikesCutsTheBurstOnly()
        {
            FADocument burst = Documents.Imported(0, SteadyWithBurst(500));
            Assert.Equal(1, burst.OnTransformrawdataRemovespikes());
            // From 20500 photons over 48,000,000 ticks, the ranges demand that at least the 500
            // burst photons and 100,000 ticks go, while at most 1000 steady photons and 2,000,000
            // ticks are lost.
            Assert.InRange(burst.m_nStreamLengthPM1, 19000ul, 20000ul);
            Assert.InRange(burst.m_nDuration, 46000000ul, 47900000ul);

            uint[] steady = SteadyWithBurst(0);
            FADocument document = Documents.Imported(0, steady);
            Assert.Equal(1, document.OnTransformrawdataRemovespikes());
            // With no burst nothing rises above the steady rate, so intervals and duration come
            // back unchanged.
            Assert.Equal(steady, document.m_nStreamPM1);
            Assert.Equal(48000000ul, document.m_nDuration);

            // A recording shorter than the two windows the scan compares is left as it is.
            uint[] brief = Enumerable.Repeat(2400u, 100).ToArray();
            FADocument shortRecording = Documents.Imported(0, brief);
            Assert.Equal(1, shortRecording.OnTransformrawdataRemovespikes());
            Assert.Equal(brief, shortRecording.m_nStreamPM1);
        }

        [Fact]
        public void RemoveSpikesEndsInTimeMode()
        {
            // 10 kHz bins of 1 photon for 2 s, with 10 extra photons in each of 50 bins at 1 s.
            uint[] counts = Enumerable.Range(0, 20000).Select(i => i >= 10000 && i < 10050 ? 11u : 1u).ToArray();
            FADocument document = Documents.New();
            document.m_nSamplingFrequency = 10000;
            string path = Documents.RawFile(counts);
            document.m_nImportRawFormat = 1;
            Assert.Equal(1, document.ImportRaw(path));
            System.IO.File.Delete(path);

            // The file is already deleted, so the transform works only on what ImportRaw loaded at
            // the 10 kHz frequency set before the import.
            Assert.Equal(1, document.OnTransformrawdataRemovespikes());
            Assert.Equal(1u, document.m_nSamplingMode);
            Assert.Equal(10000u, document.m_nSamplingFrequency);
            // Of the 20000 bins, at least the 50 burst bins and at most 1000 in all may be cut.
            Assert.InRange(document.m_nStreamLengthTM1, 19000ul, 19950ul);
            // The burst is gone; only the bin where the cut joins may hold the two photons at its ends.
            Assert.InRange(document.m_nStreamTM1.Max(), 1u, 2u);
        }
    }
}
