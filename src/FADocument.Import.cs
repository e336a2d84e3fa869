/*
 * Loads raw measurement files into per-channel streams, converts time-mode bins into photon
 * intervals, and builds the display intensity trace and its statistics. AppendRaw fills the
 * unmanaged import buffer, then decodes it into stream arrays and sets the duration, photon sums,
 * sampling mode and channel modes that the other methods read. m_nDuration is held in clock ticks
 * in both modes. GenerateDisplayTrace must run before DisplayTraceRangeAndStatistics, which does
 * nothing until m_bDisplayTraceAvailable is set and relies on the interval, length and zoom stored
 * there.
 */
using System;
using System.Buffers.Binary;
using System.IO;

namespace FAlib
{
    public partial class FADocument
    {
        // Reads a raw data file into the import buffer and decodes it by m_nImportRawFormat:
        // 0 photon mode channel 1, 1 time mode channel 1, 2 time mode with channel 1 and 2 pairs.
        // Every word is a little-endian unsigned 32-bit value. Only index 0 is ever passed.
        // 将原始数据文件读入导入缓冲区，并按m_nImportRawFormat解码。
        public unsafe int AppendRaw(uint index, string filename)
        {
            UInt64 i, words, sum, sum2;
            uint recordSize;
            // An unknown format is rejected before the file, the buffer or any stream is touched.
            if (m_nImportRawFormat == 0 || m_nImportRawFormat == 1)
            {
                recordSize = 4;
            }
            else if (m_nImportRawFormat == 2)
            {
                recordSize = 8;
            }
            else
            {
                return 0;
            }

            // Read the whole file into the unmanaged import buffer
            // 将整个文件读入非托管导入缓冲区
            try
            {
                using (FileStream file = new FileStream(filename, FileMode.Open, FileAccess.Read))
                {
                    m_nImportedLength = (UInt64)file.Length;
                    // Empty files and files that do not end on a whole record fail before the old
                    // buffer is freed. For example, format 2 with 12 bytes fails, because 12 % 8 =
                    // 4.
                    if (m_nImportedLength == 0 || m_nImportedLength % recordSize != 0)
                    {
                        return 0;
                    }
                    // The previous buffer is freed before a new one of the file's size is
                    // allocated. yw accepts the null pointer of a first import. ReadExactly throws
                    // EndOfStreamException, an IOException, if fewer bytes arrive.
                    Module1.yw(m_nImportedWholeStream);
                    m_nImportedWholeStream = (Byte*)Module1.yv((uint)m_nImportedLength);
                    file.ReadExactly(new Span<Byte>(m_nImportedWholeStream, (int)m_nImportedLength));
                }
            }
            catch (IOException)
            {
                // A missing file raises FileNotFoundException, an IOException, so it returns 0
                // here.
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }

            // The earlier streams are replaced
            // 替换之前的数据流
            m_nStreamPM1 = null;
            m_nStreamPM2 = null;
            m_nStreamTM1 = null;
            m_nStreamTM2 = null;
            m_nStreamLengthPM1 = 0;
            m_nStreamLengthPM2 = 0;
            m_nStreamLengthTM1 = 0;
            m_nStreamLengthTM2 = 0;
            // Format 0 never sets the channel 2 sum, so it is reset here. The time-mode branch
            // assigns it again.
            m_nSumOfPhotons2 = 0;

            ReadOnlySpan<Byte> data = new ReadOnlySpan<Byte>(m_nImportedWholeStream, (int)m_nImportedLength);
            words = m_nImportedLength / recordSize;
            sum = 0;
            sum2 = 0;
            if (m_nImportRawFormat == 0)
            {
                // Each word is the number of clock ticks since the previous photon.
                // 每个字是自上一个光子以来的时钟周期数。
                m_nStreamPM1 = new UInt32[words];
                for (i = 0; i < words; i++)
                {
                    // Word i of a 4-byte record format starts at byte i * 4.
                    m_nStreamPM1[i] = BinaryPrimitives.ReadUInt32LittleEndian(data.Slice((int)(i * recordSize)));
                    sum += m_nStreamPM1[i];
                }
                m_nStreamLengthPM1 = words;
                m_nSumOfPhotons1 = words;
                // The summed intervals give the tick of the last photon, used as the duration. For
                // example, 1000 intervals of 2400 ticks make 2400000 ticks, which is 0.1 s at 24
                // MHz.
                m_nDuration = sum;
                m_nSamplingMode = 0;
            }
            else
            {
                // Each record holds the photon counts of one bin.
                // 每条记录保存一个时间分档的光子计数。
                m_nStreamTM1 = new UInt32[words];
                if (m_nImportRawFormat == 2)
                {
                    m_nStreamTM2 = new UInt32[words];
                    m_nStreamLengthTM2 = words;
                }
                for (i = 0; i < words; i++)
                {
                    m_nStreamTM1[i] = BinaryPrimitives.ReadUInt32LittleEndian(data.Slice((int)(i * recordSize)));
                    sum += m_nStreamTM1[i];
                    if (m_nImportRawFormat == 2)
                    {
                        // In format 2, record i holds the channel 1 count at byte 8i and the
                        // channel 2 count at byte 8i + 4.
                        m_nStreamTM2[i] = BinaryPrimitives.ReadUInt32LittleEndian(data.Slice((int)(i * recordSize + 4)));
                        sum2 += m_nStreamTM2[i];
                    }
                }
                m_nStreamLengthTM1 = words;
                m_nSumOfPhotons1 = sum;
                m_nSumOfPhotons2 = sum2;
                // The duration is the number of bins times clock ticks per bin, rounded down. For
                // example, 4 bins at 24 ticks each give 96 ticks.
                m_nDuration = words * m_nClockFrequency / m_nSamplingFrequency;
                m_nSamplingMode = 1;
            }
            // The correlation channels follow the channels, as in OnTransformrawdataDeletechannels.
            // 相关通道跟随数据通道。
            m_nChannelMode = m_nImportRawFormat == 2 ? 3u : 1u;
            m_nCorrelationChannelMode = m_nImportRawFormat == 2 ? 7u : 1u;
            return 1;
        }

        // Transform Time Mode-data to Photon mode
        // 将时间模式数据转换为光子模式
        public int OnTransformrawdataTimetophotonmode()
        {
            // Conversion runs only from time mode, so a second call returns 0.
            if (m_nSamplingMode != 1)
            {
                return 0;
            }
            m_bProcessing = 1;
            if ((m_nChannelMode & 1) != 0)
            {
                m_nStreamPM1 = TimeToPhotonStream(m_nStreamTM1, m_nStreamLengthTM1, out m_nSumOfPhotons1);
                // Each photon contributes exactly one interval, so the stream length equals the
                // photon count.
                m_nStreamLengthPM1 = m_nSumOfPhotons1;
                // The time streams are released, so the bins are no longer held once converted.
                m_nStreamTM1 = null;
                m_nStreamLengthTM1 = 0;
            }
            if ((m_nChannelMode & 2) != 0)
            {
                m_nStreamPM2 = TimeToPhotonStream(m_nStreamTM2, m_nStreamLengthTM2, out m_nSumOfPhotons2);
                m_nStreamLengthPM2 = m_nSumOfPhotons2;
                m_nStreamTM2 = null;
                m_nStreamLengthTM2 = 0;
            }
            m_nSamplingMode = 0;
            m_bProcessing = 0;
            return 1;
        }

        // The n photons of a bin are spread evenly inside it: photon j sits at the bin's start plus
        // (j + 1) / n of a bin, rounded up to a whole tick, so the last one ends the bin.
        // 每个分档的n个光子均匀分布在分档内。
        private UInt32[] TimeToPhotonStream(UInt32[] stream, UInt64 length, out UInt64 photons)
        {
            UInt64 i, j, next, binStart, binWidth, position, previous;
            photons = 0;
            // The first pass totals the photons to size the interval array.
            for (i = 0; i < length; i++)
            {
                photons += stream[i];
            }
            UInt32[] result = new UInt32[photons];
            previous = 0;
            next = 0;
            for (i = 0; i < length; i++)
            {
                // Bin edges are computed from i each time, so rounding does not accumulate;
                // neighbouring bins may differ by one tick in width.
                binStart = i * m_nClockFrequency / m_nSamplingFrequency;
                binWidth = (i + 1) * m_nClockFrequency / m_nSamplingFrequency - binStart;
                for (j = 0; j < stream[i]; j++)
                {
                    // This is the ceiling of (j + 1) * width / n. For a width of 24 and 5 photons,
                    // the offsets are 5, 10, 15, 20 and 24.
                    position = binStart + ((j + 1) * binWidth + stream[i] - 1) / stream[i];
                    // The interval runs from the previous photon, which may lie several empty bins
                    // earlier.
                    result[next] = (UInt32)(position - previous);
                    previous = position;
                    next++;
                }
            }
            return result;
        }

        // Generates the intensity trace of the rawdata display panel at the given zoom.
        // 按给定缩放生成原始数据显示面板的强度轨迹。
        public void GenerateDisplayTrace(float zoom)
        {
            UInt64 i, length;
            m_rDisplayTraceZoom = zoom;
            // The number of points scales with the zoom, so zoom 2.0 gives twice the points of
            // zoom 1.0.
            length = (UInt64)(m_nDisplayTraceResolution * zoom);
            m_nDisplayTraceLength = length;
            m_rDisplayTime = null;
            m_rDisplayTrace1 = null;
            m_rDisplayTrace2 = null;
            m_bDisplayTraceAvailable = 0;
            // With no points or zero duration there is no trace, and the interval below would
            // divide by zero.
            if (length == 0 || m_nDuration == 0)
            {
                return;
            }
            // Each point covers the same share of the measurement; the rate is given in kHz.
            // 每个点覆盖测量的相同部分；计数率以kHz为单位。
            m_rDisplayTraceInterval = (float)((double)m_nDuration / m_nClockFrequency / length);
            m_rDisplayTime = new float[length];
            for (i = 0; i < length; i++)
            {
                m_rDisplayTime[i] = i * m_rDisplayTraceInterval;
            }
            if ((m_nChannelMode & 1) != 0)
            {
                m_rDisplayTrace1 = DisplayTraceOfChannel(m_nStreamPM1, m_nStreamLengthPM1, m_nStreamTM1, m_nStreamLengthTM1);
            }
            if ((m_nChannelMode & 2) != 0)
            {
                m_rDisplayTrace2 = DisplayTraceOfChannel(m_nStreamPM2, m_nStreamLengthPM2, m_nStreamTM2, m_nStreamLengthTM2);
            }
            m_bDisplayTraceAvailable = 1;
        }

        /// <summary>
        /// Bins one channel's samples or photons into the display points that span the whole
        /// measurement and returns each point's rate in kHz.
        /// </summary>
        private float[] DisplayTraceOfChannel(UInt32[] streamPM, UInt64 lengthPM, UInt32[] streamTM, UInt64 lengthTM)
        {
            UInt64 i, point, tick;
            UInt64 length = m_nDisplayTraceLength;
            float[] trace = new float[length];
            if (m_nSamplingMode == 1)
            {
                for (i = 0; i < lengthTM; i++)
                {
                    // Samples are mapped by their share of the sample count. Min keeps rounding
                    // from ever indexing past the last point.
                    point = Math.Min(i * length / lengthTM, length - 1);
                    trace[point] += streamTM[i];
                }
            }
            else
            {
                tick = 0;
                for (i = 0; i < lengthPM; i++)
                {
                    tick += streamPM[i];
                    // A photon is placed by its tick's share of the duration. A photon at exactly
                    // the final tick falls into the last point through Min.
                    point = Math.Min((UInt64)((double)tick * length / m_nDuration), length - 1);
                    trace[point] += 1.0f;
                }
            }
            for (i = 0; i < length; i++)
            {
                // Dividing count by seconds gives photons per second, and dividing by 1000 gives
                // kHz. For example, 2 photons in a 0.2 ms point make 10 kHz.
                trace[i] = trace[i] / m_rDisplayTraceInterval / 1000.0f;
            }
            return trace;
        }

        // Calculates the range and the averages of the visible part of the display trace.
        // 计算显示轨迹可见部分的范围和平均值。
        public void DisplayTraceRangeAndStatistics(float start)
        {
            if (m_bDisplayTraceAvailable == 0)
            {
                return;
            }
            UInt64 i, first, end;
            float min = float.MaxValue, max = float.MinValue;
            double sum1 = 0.0, sum2 = 0.0;
            m_rDisplayTraceRangeStart = start;
            double duration = (double)m_nDuration / m_nClockFrequency;
            // The start time in seconds becomes a rounded point index, and the visible span is the
            // full duration divided by the zoom. For example, at zoom 2 over 2 ms, with a 2 µs
            // interval and a start of 1 ms, the points shown are 500 to 999.
            first = (UInt64)Math.Min(start / m_rDisplayTraceInterval + 0.5, (double)m_nDisplayTraceLength);
            end = (UInt64)Math.Min((start + duration / m_rDisplayTraceZoom) / m_rDisplayTraceInterval + 0.5,
                    (double)m_nDisplayTraceLength);
            // An empty window returns and leaves the previous range and averages as they were.
            if (end <= first)
            {
                return;
            }
            // Min and max cover only channels that are both present and selected for display,
            // while the averages cover every present trace.
            uint shown = m_nDisplayTraceChannelMode & m_nChannelMode;
            for (i = first; i < end; i++)
            {
                if (m_rDisplayTrace1 != null)
                {
                    sum1 += m_rDisplayTrace1[i];
                    if ((shown & 1) != 0)
                    {
                        min = Math.Min(min, m_rDisplayTrace1[i]);
                        max = Math.Max(max, m_rDisplayTrace1[i]);
                    }
                }
                if (m_rDisplayTrace2 != null)
                {
                    sum2 += m_rDisplayTrace2[i];
                    if ((shown & 2) != 0)
                    {
                        min = Math.Min(min, m_rDisplayTrace2[i]);
                        max = Math.Max(max, m_rDisplayTrace2[i]);
                    }
                }
            }
            // min stays above max when no value was included, and the previous range is then kept.
            if (min <= max)
            {
                m_rDisplayTraceRangeMin = min;
                m_rDisplayTraceRangeMax = max;
            }
            m_rDisplayTraceRangeAve1 = (float)(sum1 / (end - first));
            m_rDisplayTraceRangeAve2 = (float)(sum2 / (end - first));
        }
    }
}
