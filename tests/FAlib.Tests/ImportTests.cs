/*
 * Checks ImportRaw on photon, one-channel time and two-channel time files, including the display
 * trace and duration it leaves. It also covers rejection of missing, empty and partial files,
 * zoomed trace statistics, and a round trip from time mode to photon mode and back.
 */
using System;
using System.IO;
using System.Linq;
using FAlib;
using Xunit;

namespace FAlib.Tests
{
    public class ImportTests
    {
        [Fact]
        public void PhotonFileGivesStreamDurationAndTrace()
        {
            // 1000 photons, one every 2400 ticks (100 µs): 0.1 s at 10 kHz.
            uint[] intervals = Enumerable.Repeat(2400u, 1000).ToArray();
            FADocument document = Documents.Imported(0, intervals);

            Assert.Equal(1, document.m_bImportedAvailable);
            Assert.Equal(intervals, document.m_nStreamPM1);
            Assert.Equal(1000ul, document.m_nSumOfPhotons1);
            Assert.Equal(2400000ul, document.m_nDuration);
            Assert.Equal(1u, document.m_nChannelMode);
            Assert.Equal(0u, document.m_nSamplingMode);
            Assert.Equal(1, document.m_bDisplayTraceAvailable);
            // The default trace length is 500 points at zoom 1.
            Assert.Equal(500ul, document.m_nDisplayTraceLength);
            Assert.Null(document.m_rDisplayTrace2);
            // The 1000 photons over 0.1 s give 10 kHz.
            Assert.Equal(10.0, document.m_rDisplayTraceRangeAve1, 3);
        }

        [Fact]
        public void TwoChannelTimeFileConvertsToPhotonMode()
        {
            FADocument document = Documents.New();
            document.m_nImportRawFormat = 2;
            document.m_bFAAutoConvert = 1;
            // The words form pairs (3,0), (1,2), (0,5) and (2,2). Channel 1 totals 3+1+0+2 = 6
            // photons and channel 2 totals 0+2+5+2 = 9.
            string path = Documents.RawFile(3, 0, 1, 2, 0, 5, 2, 2);
            Assert.Equal(1, document.ImportRaw(path));
            File.Delete(path);

            Assert.Equal(3u, document.m_nChannelMode);
            Assert.Equal(0u, document.m_nSamplingMode);
            Assert.Equal(6ul, document.m_nStreamLengthPM1);
            Assert.Equal(9ul, document.m_nStreamLengthPM2);
            Assert.Null(document.m_nStreamTM1);
            // There are 4 bins of 24 clock ticks each.
            Assert.Equal(4ul * 24, document.m_nDuration);
        }

        [Fact]
        public void MissingOrEmptyFileFails()
        {
            FADocument document = Documents.New();
            Assert.Equal(0, document.ImportRaw(Path.Combine(Path.GetTempPath(), "falib-missing.raw")));
            Assert.Equal(0, document.m_bImportedAvailable);

            string empty = Documents.RawFile();
            Assert.Equal(0, document.ImportRaw(empty));
            Assert.Equal(0, document.m_bImportedAvailable);

            // A two-channel file needs whole pairs of words.
            string odd = Documents.RawFile(1, 2, 3);
            document.m_nImportRawFormat = 2;
            Assert.Equal(0, document.ImportRaw(odd));
            File.Delete(empty);
            File.Delete(odd);
        }

        [Fact]
        public void ZoomedTraceShowsRangeOfLaterHalf()
        {
            // Time mode: 1000 bins of 1 photon, then 1000 bins of 3 photons (1 MHz bins).
            uint[] counts = Enumerable.Repeat(1u, 1000).Concat(Enumerable.Repeat(3u, 1000)).ToArray();
            FADocument document = Documents.Imported(1, counts);
            // 1000 bins of 1 photon and 1000 bins of 3 photons give 4000 photons. One photon per 1
            // µs bin is a rate of 1000 kHz.
            Assert.Equal(4000ul, document.m_nSumOfPhotons1);
            Assert.Equal(1000.0, document.m_rDisplayTraceRangeMin, 1);
            Assert.Equal(3000.0, document.m_rDisplayTraceRangeMax, 1);

            document.GenerateDisplayTrace(2.0f);
            Assert.Equal(1000ul, document.m_nDisplayTraceLength);
            document.DisplayTraceRangeAndStatistics(0.001f);
            Assert.Equal(0.001f, document.m_rDisplayTraceRangeStart);
            Assert.Equal(3000.0, document.m_rDisplayTraceRangeMin, 1);
            Assert.Equal(3000.0, document.m_rDisplayTraceRangeMax, 1);
            Assert.Equal(3000.0, document.m_rDisplayTraceRangeAve1, 1);
        }

        [Fact]
        public void TimeToPhotonAndBackGivesTheBins()
        {
            uint[] counts = { 2, 0, 5, 1, 30, 0, 0, 4, 3, 3 };
            FADocument document = Documents.Imported(1, counts);
            Assert.Equal(1, document.OnTransformrawdataTimetophotonmode());
            Assert.Equal(0u, document.m_nSamplingMode);
            // The counts sum to 48 photons.
            Assert.Equal(48ul, document.m_nSumOfPhotons1);
            Assert.Null(document.m_nStreamTM1);
            Assert.Equal(0, document.OnTransformrawdataTimetophotonmode());

            // Converting back at the same sampling frequency must reproduce the original bins
            // exactly.
            Assert.Equal(1, document.OnTransformrawdataPhotontotimemode(document.m_nSamplingFrequency, 1, 0.0, 1.0));
            Assert.Equal(1u, document.m_nSamplingMode);
            Assert.Equal(counts, document.m_nStreamTM1);
        }
    }
}
