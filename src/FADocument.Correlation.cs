/*
 * Turns the photon data of one or two channels into count bins at the current correlation
 * frequency, optionally detrends them block by block, and computes auto- and cross-correlation
 * curves over a quasi-logarithmic lag list. CorrelationProcessTime builds the lag arrays first,
 * because CorrelationCurve reads m_nCorrelationLagIndex for every point. It then calls
 * CorrelationCounts once per enabled channel and CorrelationCurve once per requested channel pair.
 * Finally CorrelationEvaluate scores the tail of each curve. m_bProcessedFCS is cleared on entry
 * and set to 1 only when the curves have been replaced.
 */
using System;

namespace FAlib
{
    public partial class FADocument
    {
        // Computes the auto- and cross-correlation curves at m_nCurrCorrFrequency, detrended at
        // m_rCurrDetFrequencyA (channel 1) and m_rCurrDetFrequencyB (channel 2).
        // 在m_nCurrCorrFrequency下计算自相关和互相关曲线。
        public int CorrelationProcessTime()
        {
            UInt64 k, length, lag;
            m_bProcessedFCS = 0;
            // This is the number of correlation bins: duration ticks times bins per second,
            // divided by ticks per second. For example, 10 s at a 24 MHz clock and a 10 kHz
            // correlation frequency gives 240000000 * 10000 / 24000000 = 100000 bins.
            length = m_nDuration * m_nCurrCorrFrequency / m_nClockFrequency;

            // Lag list: the spacing grows by m_nCorrelationMTBase every m_nCorrelationMTSteps lags
            // 延迟列表：每m_nCorrelationMTSteps个延迟，间距增长m_nCorrelationMTBase倍
            m_nCorrelationLagIndex = new UInt64[m_nCorrelationLength];
            m_rCorrelationLagTime = new double[m_nCorrelationLength];
            lag = 1;
            for (k = 0; k < m_nCorrelationLength; k++)
            {
                m_nCorrelationLagIndex[k] = lag;
                m_rCorrelationLagTime[k] = lag * 1e+06 / m_nCurrCorrFrequency;
                // k / m_nCorrelationMTSteps is integer division, so the first MTSteps lags step by
                // 1 and later groups by base, base squared and so on. With base 2 and 4 steps the
                // lags are 1, 2, 3, 4, 5, 7, 9, 11, 13, 17. A lag time is in microseconds: lag 1
                // at 10 kHz is 100 µs.
                lag += (UInt64)Math.Pow(m_nCorrelationMTBase, k / m_nCorrelationMTSteps);
            }
            // Lags never decrease, so checking the last one guarantees that every lag leaves at
            // least one bin pair in CorrelationCurve. The zero-length test comes first so the
            // index is never -1. On this return the earlier curves are kept but the lag arrays are
            // already new.
            if (m_nCorrelationLength == 0 || m_nCorrelationLagIndex[m_nCorrelationLength - 1] >= length)
            {
                return 0;
            }

            double[] counts1 = null, counts2 = null;
            if ((m_nChannelMode & 1) != 0)
            {
                counts1 = CorrelationCounts(m_nStreamPM1, m_nStreamLengthPM1, m_nStreamTM1, m_nStreamLengthTM1,
                        length, m_rCurrDetFrequencyA);
            }
            if ((m_nChannelMode & 2) != 0)
            {
                counts2 = CorrelationCounts(m_nStreamPM2, m_nStreamLengthPM2, m_nStreamTM2, m_nStreamLengthTM2,
                        length, m_rCurrDetFrequencyB);
            }
            // Returning here, before the curves are cleared, leaves the previous curves in place
            // when no enabled channel has photons.
            if (counts1 == null && counts2 == null)
            {
                return 0;
            }

            // Curves are cleared so that a pair no longer requested reads as null rather than as a
            // stale curve.
            m_rCorrelationValue1 = null;
            m_rCorrelationValue2 = null;
            m_rCorrelationValueX = null;
            if ((m_nCorrelationChannelMode & 1) != 0 && counts1 != null)
            {
                m_rCorrelationValue1 = CorrelationCurve(counts1, counts1);
            }
            if ((m_nCorrelationChannelMode & 2) != 0 && counts2 != null)
            {
                m_rCorrelationValue2 = CorrelationCurve(counts2, counts2);
            }
            // The cross curve needs both channels. Channel 1 is the earlier signal and channel 2
            // is read at t + lag.
            if ((m_nCorrelationChannelMode & 4) != 0 && counts1 != null && counts2 != null)
            {
                m_rCorrelationValueX = CorrelationCurve(counts1, counts2);
            }

            // Evaluate the tail of each curve for the choice of the detrending frequency
            // 评估每条曲线的尾部，用于选择去趋势频率
            m_rTrendCorrEval1 = CorrelationEvaluate(m_rCorrelationValue1);
            m_rTrendCorrEval2 = CorrelationEvaluate(m_rCorrelationValue2);
            m_rTrendCorrEvalX = CorrelationEvaluate(m_rCorrelationValueX);

            m_bProcessedFCS = 1;
            return 1;
        }

        // Photon counts of one channel per correlation bin, detrended when m_nDetrendMode is set.
        // Returns null for a channel without photons.
        // 一个通道每个相关分档的光子计数，必要时去趋势。
        private double[] CorrelationCounts(UInt32[] streamPM, UInt64 lengthPM, UInt32[] streamTM, UInt64 lengthTM,
                UInt64 length, double detrendFrequency)
        {
            UInt64 i, bin, tick, block, first, end;
            double total = 0.0, sum;
            double[] counts = new double[length];
            // In time mode, sample i goes to bin i * corrFreq / samplingFreq. At 1 MHz sampling
            // and 10 kHz correlation, 100 samples share a bin, and samples past the last whole bin
            // are dropped.
            if (m_nSamplingMode == 1)
            {
                for (i = 0; i < lengthTM; i++)
                {
                    bin = i * m_nCurrCorrFrequency / m_nSamplingFrequency;
                    if (bin < length)
                    {
                        counts[bin] += streamTM[i];
                        total += streamTM[i];
                    }
                }
            }
            else
            {
                // In photon mode the running sum of intervals is the photon's arrival tick.
                // Photons in the partial bin at the end are dropped, because length was rounded
                // down.
                tick = 0;
                for (i = 0; i < lengthPM; i++)
                {
                    tick += streamPM[i];
                    bin = tick * m_nCurrCorrFrequency / m_nClockFrequency;
                    if (bin < length)
                    {
                        counts[bin] += 1.0;
                        total += 1.0;
                    }
                }
            }
            // An empty channel returns null, which the caller treats like a disabled channel. This
            // also keeps total / length below from being zero.
            if (total == 0.0)
            {
                return null;
            }

            // Each block of 1 / detrendFrequency s is scaled to the mean of all bins
            // 每个1/detrendFrequency秒的块被缩放到所有分档的平均值
            if (m_nDetrendMode != 0)
            {
                // block is the number of bins in one detrending period, rounded and at least 1.
                // For example, 2000 Hz and 0.5 Hz give 4000 bins. The last block may be shorter
                // than the others.
                block = Math.Max((UInt64)(m_nCurrCorrFrequency / detrendFrequency + 0.5), 1);
                for (first = 0; first < length; first = end)
                {
                    end = Math.Min(first + block, length);
                    sum = 0.0;
                    for (i = first; i < end; i++)
                    {
                        sum += counts[i];
                    }
                    // An empty block is skipped, which avoids dividing by zero; its bins stay 0.
                    if (sum == 0.0)
                    {
                        continue;
                    }
                    for (i = first; i < end; i++)
                    {
                        // Every bin is multiplied by the overall mean divided by its block's mean.
                        // With an overall mean of 2 and a block mean of 4, the bins of that block
                        // are halved, so slow drifts in rate are flattened.
                        counts[i] = counts[i] * (total / length) / (sum / (end - first));
                    }
                }
            }
            return counts;
        }

        // G(lag) = <a(t) b(t + lag)> / (<a> <b>) - 1 over the pairs that the lag leaves.
        // 相关函数G(lag)。
        private double[] CorrelationCurve(double[] a, double[] b)
        {
            UInt64 k, t, lag, pairs;
            UInt64 length = (UInt64)a.Length;
            double[] curve = new double[m_nCorrelationLength];
            // Prefix sums give each lag's window sums in constant time. sumA[pairs] is the sum of
            // a[0..pairs) and sumB[length] - sumB[lag] is the sum of b[lag..length).
            double[] sumA = new double[length + 1], sumB = new double[length + 1];
            for (t = 0; t < length; t++)
            {
                sumA[t + 1] = sumA[t] + a[t];
                sumB[t + 1] = sumB[t] + b[t];
            }
            for (k = 0; k < m_nCorrelationLength; k++)
            {
                lag = m_nCorrelationLagIndex[k];
                // pairs is at least 1, because every lag is at most the last one, which
                // CorrelationProcessTime checked to be below length.
                pairs = length - lag;
                double product = 0.0;
                for (t = 0; t < pairs; t++)
                {
                    product += a[t] * b[t + lag];
                }
                double norm = (sumA[pairs] / pairs) * ((sumB[length] - sumB[lag]) / pairs);
                // For constant inputs a = b = c, the product mean and norm are both c², so G is 0.
                // A window with no counts gives norm 0 and the point is set to 0 instead of
                // dividing.
                curve[k] = norm > 0.0 ? product / pairs / norm - 1.0 : 0.0;
            }
            return curve;
        }

        // |mean of the last m_nEvalDepth values|, relative to |first value| when m_bEvalNorm is set.
        // 曲线最后m_nEvalDepth个值的平均值的绝对值。
        private double CorrelationEvaluate(double[] curve)
        {
            if (curve == null)
            {
                return 0.0;
            }
            // depth is clamped to the range 1 to m_nCorrelationLength. A non-null curve exists
            // only after CorrelationProcessTime passed its nonzero-length check.
            uint i, depth = Math.Min(Math.Max(m_nEvalDepth, 1), m_nCorrelationLength);
            double sum = 0.0;
            for (i = m_nCorrelationLength - depth; i < m_nCorrelationLength; i++)
            {
                sum += curve[i];
            }
            double eval = Math.Abs(sum / depth);
            // With normalization, a tail mean of -0.02 and a first value of 0.8 give 0.025. A zero
            // first value leaves the plain magnitude.
            if (m_bEvalNorm != 0 && curve[0] != 0.0)
            {
                eval = eval / Math.Abs(curve[0]);
            }
            return eval;
        }
    }
}
