/*
 * Holds the state of a two-channel photon-count analysis session in public fields, and implements
 * the steps that change it: reset, raw import, editing of the photon-mode and time-mode streams,
 * and sizing and tuning of the correlation. Initialize allocates the six four-entry G arrays and
 * must run before OnNewDocument, which writes into them while resetting most settings. The editing
 * methods pick channels through bits 1 and 2 of m_nChannelMode and branch on m_nSamplingMode,
 * where 1 means time mode; photon-mode entries are gaps in clock ticks and time-mode entries are
 * counts per bin. OnTransformrawdataRemovespikes builds a temporary time mode, scans it with
 * sliding windows and cuts each spike through OnTransformrawdataDeleteselected.
 * CorrelationBestCorrection reruns CorrelationDetermineLength and CorrelationProcessTime over a
 * series of detrending frequencies and keeps the lowest score.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace FAlib
{
    public partial class FADocument
    {
        //Statement for Data import
        public String m_cImportRawPath;
        /// <summary>
        /// The file list of an import. ImportRaw does not read it: it sets the list length to 1 and
        /// hands its own filename argument straight to AppendRaw.
        /// </summary>
        public String[] m_cImportRawList;
        /// <summary>
        /// Upper bound of the AppendRaw loop index in ImportRaw; the loop is a do-while, so
        /// AppendRaw runs at least once even if this is 0.
        /// </summary>
        public uint m_nImportRawListLength;
        public uint m_nImportRawFormat;

        public int m_nFAOffsetTM1, m_nFAOffsetTM2;
        public double m_rFAScaleTM;
        /// <summary>
        /// When nonzero and the imported data are in time mode (m_nSamplingMode 1), ImportRaw calls
        /// OnTransformrawdataTimetophotonmode right after the import; OnNewDocument sets it to 0.
        /// </summary>
        public int m_bFAAutoConvert;
        public Byte m_nPQRoute1, m_nPQRoute2;
        public Byte m_nZNDet1, m_nZNDet2;
        /// <summary>
        /// Unmanaged pointer to the imported raw bytes. Initialize, OnNewDocument and ImportRaw
        /// each pass it to Module1.yw and then set it to null, so after an import finishes it is
        /// null again.
        /// </summary>
        public unsafe Byte* m_nImportedWholeStream;
        public UInt64 m_nImportedLength;
        /// <summary>
        /// ImportRaw sets this to 0 before the AppendRaw loop and to that loop's result (1 or 0)
        /// afterwards.
        /// </summary>
        public int m_bImportedAvailable;

        // Statements for Check Integrity
        public UInt32 m_nClockFrequency, m_nSamplingFrequency;
        /// <summary>
        /// m_nSamplingMode 1 means the streams hold time-mode bins; any other value (0 by default)
        /// means photon mode. m_nChannelMode is a bit mask: bit 1 enables channel 1 and bit 2
        /// channel 2, so 3 means both.
        /// </summary>
        public UInt32 m_nSamplingMode, m_nChannelMode;

        // Statements for the photon arrival data in PM and TM mode
        public UInt32[] m_nStreamPM1;
        /// <summary>
        /// Photon-mode streams: each entry is the gap in clock ticks since the previous photon.
        /// OnTransformrawdataDeleteselected and OnTransformrawdataPhotontotimemode add these gaps
        /// up and compare the running sum with times derived from m_nDuration and
        /// m_nClockFrequency.
        /// </summary>
        public UInt32[] m_nStreamPM2;
        /// <summary>
        /// Entry counts are kept in separate fields and compared with as the loop bounds, so every
        /// method that replaces a stream array also updates its length.
        /// </summary>
        public UInt64 m_nStreamLengthPM1;
        public UInt64 m_nStreamLengthPM2;
        /// <summary>
        /// Time-mode streams: each entry is the photon count in one bin at m_nSamplingFrequency.
        /// </summary>
        public UInt32[] m_nStreamTM1;
        public UInt32[] m_nStreamTM2;
        public UInt64 m_nStreamLengthTM1;
        public UInt64 m_nStreamLengthTM2;
        /// <summary>
        /// m_nDuration is the recording length in clock ticks. In time mode it is rebuilt as clock
        /// × bins / sampling frequency, so 1,000,000 bins at 1 MHz with the default 24 MHz clock
        /// gives 24,000,000 ticks, which is one second.
        /// </summary>
        public UInt64 m_nDuration, m_nSumOfPhotons1, m_nSumOfPhotons2;

        // Statements for Display Data Trace
        public int m_bDisplayTraceAvailable;
        /// <summary>
        /// Display trace data. ImportRaw rebuilds it through GenerateDisplayTrace and
        /// DisplayTraceRangeAndStatistics whether or not the import succeeded.
        /// </summary>
        public float[] m_rDisplayTime;
        public float[] m_rDisplayTrace1;
        public float[] m_rDisplayTrace2;
        public float m_rDisplayTraceZoom;
        public UInt32 m_nDisplayTraceResolution;
        public UInt64 m_nDisplayTraceLength;
        public float m_rDisplayTraceInterval, m_rDisplayTraceRangeStart;
        /// <summary>
        /// OnNewDocument starts the range with min 10000 above max 0, so the first real value
        /// replaces both.
        /// </summary>
        public float m_rDisplayTraceRangeMin, m_rDisplayTraceRangeMax;
        public float m_rDisplayTraceRangeAve1, m_rDisplayTraceRangeAve2;
        public UInt32 m_nDisplayTraceChannelMode;
        public int m_bDisplayTraceLinX, m_bDisplayTraceLinY;

        /* Statements for Processing */
        public UInt32 m_nProcessingMode;
        /// <summary>
        /// m_bProcessing is set to 1 on entry of the import and editing methods and to 0 on each of
        /// their exits; nested calls clear it early, for example when
        /// OnTransformrawdataRemovespikes calls OnTransformrawdataDeleteselected.
        /// </summary>
        public int m_bProcessing;
        public UInt32 m_nProcessingProgress;
        public UInt32 m_nProcessingStatus;
        public int m_bRequestStop;
        public int m_bSessionRunning;
        /// <summary>
        /// Results flags. ImportRaw clears the FCS, fractal and PCH flags but leaves
        /// m_bProcessedCPM as it was; DisplayCorrelationStatistics does nothing unless
        /// m_bProcessedFCS is nonzero.
        /// </summary>
        public int m_bProcessedFCS;
        public int m_bProcessedFractal;
        public int m_bProcessedPCH;
        public int m_bProcessedCPM;
        public String m_sConfigFileName;
        public int m_bInteractive;

        // Statement for the results image display
        // Data Correlation and Trend Detrending Arrays
        public UInt32 m_nCorrelationChannelMode;
        /// <summary>
        /// m_nCorrelationChannelMode uses bit 1 for channel 1, bit 2 for channel 2 and bit 4 for
        /// the X curve; OnNewDocument sets 7, all three, and OnTransformrawdataDeletechannels
        /// reduces it to a single channel bit, which also drops the X curve.
        /// </summary>
        public int m_bCorrelationSelected;
        public double m_rCorrelationFirstPoint, m_rCorrelationSecondPoint;
        /// <summary>
        /// CorrelationDetermineLength overwrites these with base 2 and 10 steps on every call, so
        /// values set elsewhere have no effect on the lag grid it builds.
        /// </summary>
        public UInt32 m_nCorrelationMTSteps;
        public int m_nCorrelationMTBase;

        public UInt32 m_nCorrelationMode;
        public UInt32 m_nCorrelationFrequency;
        /// <summary>
        /// m_nCurrCorrFrequency is the rate CorrelationDetermineLength reads.
        /// CorrelationBestCorrection sets it to m_nEvalCorrFrequency (default 2000) during the
        /// detrending scan and back to m_nCorrelationFrequency (default 100000) for the final run.
        /// </summary>
        public UInt32 m_nEvalCorrFrequency, m_nCurrCorrFrequency;

        public UInt32 m_nDetrendMode;
        /// <summary>
        /// m_rDetrendFrequency is the highest trial frequency of the scan; the A and B values are
        /// the ones in force while CorrelationProcessTime runs, set per trial and finally to the
        /// chosen entries of m_rTrendCorrFreq.
        /// </summary>
        public double m_rDetrendFrequency, m_rCurrDetFrequencyA, m_rCurrDetFrequencyB;
        /// <summary>
        /// m_nEvalOffset is added to the best scan index in CorrelationBestCorrection and clamped
        /// to the last step.
        /// </summary>
        public UInt32 m_nEvalDepth, m_nEvalOffset;
        public int m_bEvalNorm, m_bEvalSym;
        /// <summary>
        /// With the defaults 9 steps and factor √2, the trial frequencies run 2.0, 1.414, 1.0,
        /// 0.707 … down to 2/16 = 0.125.
        /// </summary>
        public UInt32 m_nEvalSteps; public double m_rEvalFactor;
        /// <summary>
        /// Selects how CorrelationBestCorrection combines the three evaluation values into a score;
        /// 11 scores the two channels separately.
        /// </summary>
        public UInt32 m_nEvalModel;
        public int m_bCorrParaChecked;

        public double[] m_rCorrelationLagTime;
        /// <summary>
        /// Lag bounds in microseconds: CorrelationDetermineLength starts both at 1e6 /
        /// m_nCurrCorrFrequency, so 100000 gives 10.
        /// </summary>
        public double m_rCorrelationLagMin, m_rCorrelationLagMax;
        public UInt64[] m_nCorrelationLagIndex;

        /// <summary>
        /// Number of correlation points; DisplayCorrelationStatistics indexes each enabled value
        /// array from 0 up to this count, so those arrays need at least this many entries.
        /// </summary>
        public UInt32 m_nCorrelationLength;
        public double[] m_rCorrelationValue1, m_rCorrelationValue2, m_rCorrelationValueX;
        public double[] m_rCorrelationError1, m_rCorrelationError2, m_rCorrelationErrorX;
        public double[] m_rTrendCorrFreq, m_rTrendCorrListA, m_rTrendCorrListB;
        public double m_rTrendCorrEval1, m_rTrendCorrEval2, m_rTrendCorrEvalX;
        /// <summary>
        /// The best and current scan indices are -1 after OnNewDocument, before any scan has run.
        /// </summary>
        public int m_nTrendCorrBestA, m_nTrendCorrBestB, m_nTrendCorrCurrent;
        /// <summary>
        /// Output of DisplayCorrelationStatistics: the value range over the enabled and displayed
        /// correlation curves.
        /// </summary>
        public double m_rCorrelationRangeMin, m_rCorrelationRangeMax;
        public UInt32 m_nCorrelationDisplayChannelMode;

        // intensity time trace (integration window) Data Arrays
        public double m_rIntCorrInt1Pt1, m_rIntCorrInt1Pt2;
        public double m_rIntCorrInt2Pt1, m_rIntCorrInt2Pt2;

        public double[] m_rIntCorrTime;
        public double[] m_rIntCorrCPMTrace1, m_rIntCorrCPMTrace2, m_rIntCorrCPMTraceX;
        public double[] m_rIntCorrIntTrace1, m_rIntCorrIntTrace2;
        public UInt64 m_nIntCorrTraceLength;
        /// <summary>
        /// OnNewDocument derives these from the detrend and correlation settings: average 2.0,
        /// trace 20.0 and sampling 100000 with the defaults.
        /// </summary>
        public double m_rIntCorrTraceFreq, m_rIntCorrAveFreq;
        public UInt64 m_nIntCorrSamplingFreq;

        public double m_rIntCorrBGOffset1, m_rIntCorrBGExpAmp1, m_rIntCorrBGExpRate1;
        public double m_rIntCorrBGOffset2, m_rIntCorrBGExpAmp2, m_rIntCorrBGExpRate2;
        public double m_rIntCorrXTalk12, m_rIntCorrXTalk21;
        public UInt32 m_nIntCorrNOFCh1, m_nIntCorrNOFCh2;

        public double m_rIntCorrFactorBg1, m_rIntCorrFactorBg2, m_rIntCorrFactorBgX;
        public double m_rIntCorrFactorBl1, m_rIntCorrFactorBl2, m_rIntCorrFactorBlX;
        public double m_rIntCorrFactorCt1, m_rIntCorrFactorCt2, m_rIntCorrFactorCtX;
        public double m_rIntCorrFactor1, m_rIntCorrFactor2, m_rIntCorrFactorX;

        public double m_rIntCorrCPS1Int1, m_rIntCorrCPS2Int1;
        public double m_rIntCorrCPS1Int2, m_rIntCorrCPS2Int2;

        /// <summary>
        /// Four-entry arrays created only in Initialize; OnNewDocument zeroes them in place and
        /// would fail on null if Initialize had not run.
        /// </summary>
        public double[] m_rIntCorrG1ave, m_rIntCorrG2ave, m_rIntCorrGXave;
        public double[] m_rIntCorrG1std, m_rIntCorrG2std, m_rIntCorrGXstd;

        // Data fitting Arrays
        public int m_bFitted1, m_bFitted2, m_bFittedX;

        /// <summary>
        /// Fit state; OnNewDocument sets every fit array to null and the counts and quality values
        /// to 0, so a new fit must allocate them again.
        /// </summary>
        public UInt32 m_nFitModelNo, m_nFitNoOfParas;
        public UInt32 m_nFitModus;
        public double[] m_rFitParaValue1;
        public double[] m_rFitParaValue2;
        public double[] m_rFitParaValueX;
        public double[] m_rFitParaValue1B;
        public double[] m_rFitParaValue2B;
        public double[] m_rFitParaValueXB;
        public double[] m_rFitParaConf1;
        public double[] m_rFitParaConf2;
        public double[] m_rFitParaConfX;
        public double[] m_rFitParaLower1;
        public double[] m_rFitParaLower2;
        public double[] m_rFitParaLowerX;
        public double[] m_rFitParaUpper1;
        public double[] m_rFitParaUpper2;
        public double[] m_rFitParaUpperX;
        public int[] m_bFitParaFixed1;
        public int[] m_bFitParaFixed2;
        public int[] m_bFitParaFixedX;
        public int[] m_bFitParaFixed1B;
        public int[] m_bFitParaFixed2B;
        public int[] m_bFitParaFixedXB;
        public int[] m_bFitParaChange1B;
        public int[] m_bFitParaChange2B;
        public int[] m_bFitParaChangeXB;

        public UInt32 m_nFitFirst, m_nFitSecond;
        public double m_rFitChiSq1, m_rFitChiSq2, m_rFitChiSqX;
        public double m_rFitRSqAdj1, m_rFitRSqAdj2, m_rFitRSqAdjX;
        public double[] m_rFitCorrelation1;
        public double[] m_rFitCorrelation2;
        public double[] m_rFitCorrelationX;

        /// <summary>
        /// OnNewDocument sets the annotation to the space character, byte 32.
        /// </summary>
        public Byte m_nAnnotation;
        public UInt32 m_nFCSGinf, m_nFCSLagUnit;
        public int m_bFCSSplitFile;
        /// <summary>
        /// m_rSpikesLevel is the contrast threshold, m_rIntWindow the window length and
        /// m_rCutOffLength the largest spike length in windows, all used by
        /// OnTransformrawdataRemovespikes; the defaults are 1.0, 0.01 and 5.0.
        /// </summary>
        public double m_rSpikesLevel, m_rIntWindow, m_rCutOffLength;

        // Called during state initialization.
        // 初始化状态时调用。
        public unsafe void Initialize()
        {
            //数据导入要求
            m_nImportRawFormat = 0;
            // Initialize only drops references and creates the G arrays; scalar settings keep
            // whatever values they had until OnNewDocument resets them.
            m_cImportRawList = null;
            m_cImportRawPath = "";
            // The pointer is handed to Module1.yw before being nulled; once the field is null the
            // old address is no longer reachable from this object.
            Module1.yw(m_nImportedWholeStream);
            m_nImportedWholeStream = null;

            // Defaults for PM data.
            // PM数据的默认值。
            m_nStreamPM1 = null;
            m_nStreamPM2 = null;

            // Defaults for TM data.
            // TM数据的默认值。
            m_nStreamTM1 = null;
            m_nStreamTM2 = null;

            // Defaults for 2d image data.
            // 2D图像数据的默认值。
            m_rDisplayTime = null;
            m_rDisplayTrace1 = null;
            m_rDisplayTrace2 = null;

            // Defaults for Correlation Plots.
            // 默认的相关图设置。
            m_rCorrelationLagTime = null;
            m_nCorrelationLagIndex = null;
            m_rCorrelationValue1 = null;
            m_rCorrelationValue2 = null;
            m_rCorrelationValueX = null;
            m_rCorrelationError1 = null;
            m_rCorrelationError2 = null;
            m_rCorrelationErrorX = null;
            m_rTrendCorrFreq = null;
            m_rTrendCorrListA = null;
            m_rTrendCorrListB = null;

            // Defaults for Intensity Time Trace.
            // 强度时间轨迹的默认值。
            m_rIntCorrTime = null;
            m_rIntCorrCPMTrace1 = null;
            m_rIntCorrCPMTrace2 = null;
            m_rIntCorrCPMTraceX = null;
            m_rIntCorrIntTrace1 = null;
            m_rIntCorrIntTrace2 = null;
            m_rIntCorrG1ave = null;
            m_rIntCorrG2ave = null;
            m_rIntCorrGXave = null;
            m_rIntCorrG1std = null;
            m_rIntCorrG2std = null;
            m_rIntCorrGXstd = null;
            // These six arrays are the only storage Initialize allocates, each with four entries
            // to match the 0 to 3 loop in OnNewDocument.
            m_rIntCorrG1ave = new double[4];
            m_rIntCorrG2ave = new double[4];
            m_rIntCorrGXave = new double[4];
            m_rIntCorrG1std = new double[4];
            m_rIntCorrG2std = new double[4];
            m_rIntCorrGXstd = new double[4];

            // Defaults for data fitting.
            // 数据拟合的默认值。
            m_rFitParaValue1 = null;
            m_rFitParaValue2 = null;
            m_rFitParaValueX = null;
            m_rFitParaValue1B = null;
            m_rFitParaValue2B = null;
            m_rFitParaValueXB = null;
            m_rFitParaConf1 = null;
            m_rFitParaConf2 = null;
            m_rFitParaConfX = null;
            m_rFitParaLower1 = null;
            m_rFitParaLower2 = null;
            m_rFitParaLowerX = null;
            m_rFitParaUpper1 = null;
            m_rFitParaUpper2 = null;
            m_rFitParaUpperX = null;
            m_bFitParaFixed1 = null;
            m_bFitParaFixed2 = null;
            m_bFitParaFixedX = null;
            m_bFitParaFixed1B = null;
            m_bFitParaFixed2B = null;
            m_bFitParaFixedXB = null;
            m_bFitParaChange1B = null;
            m_bFitParaChange2B = null;
            m_bFitParaChangeXB = null;
            m_rFitCorrelation1 = null;
            m_rFitCorrelation2 = null;
            m_rFitCorrelationX = null;
        }

        /// <summary>
        /// Resets processing flags, import state, streams, display, correlation, intensity-trace
        /// and fit settings to their defaults, then forces a collection; it returns 1 on every
        /// path.
        /// </summary>
        public unsafe int OnNewDocument()
        {
            // Defaults for Processing
            // 默认处理方式
            m_nProcessingMode = 0;
            m_bProcessing = 0;
            m_bSessionRunning = 0;

            m_bProcessedFCS = 0;
            m_bProcessedFractal = 0;
            m_bProcessedPCH = 0;
            m_bProcessedCPM = 0;

            m_nImportedLength = 0;
            m_bImportedAvailable = 0;

            m_nProcessingStatus = 0;
            m_nProcessingProgress = 0;
            this.m_cImportRawList = null;
            this.m_nImportRawListLength = 0;
            this.m_cImportRawPath = "";
            // This frees the import buffer and nulls the pointer, so a later release does not
            // free it twice.
            Module1.yw(m_nImportedWholeStream);
            m_nImportedWholeStream = null;
            m_nImportedLength = 0;

            // Defaults for Time Binning Dialog Parameters
            // 时间分档对话框参数的默认值
            m_nFAOffsetTM1 = 0;
            m_nFAOffsetTM2 = 0;
            m_rFAScaleTM = 1.0;
            m_bFAAutoConvert = 0;
            // Channel 1 defaults to route 1 and detector 1, channel 2 to route 2 and detector 2.
            m_nPQRoute1 = 1;
            m_nPQRoute2 = 2;
            m_nZNDet1 = 1;
            m_nZNDet2 = 2;


            // Defaults for PM data arrays.
            // PM数据阵列的默认值。
            this.m_nStreamPM1 = null;
            this.m_nStreamLengthPM1 = 0;
            this.m_nStreamPM2 = null;
            this.m_nStreamLengthPM2 = 0;

            // Default for TM data arrays.
            // 默认TM数据数组。
            this.m_nStreamTM1 = null;
            this.m_nStreamLengthTM1 = 0;
            this.m_nStreamTM2 = null;
            this.m_nStreamLengthTM2 = 0;
            this.m_nSumOfPhotons1 = 0;
            this.m_nSumOfPhotons2 = 0;
            this.m_nDuration = 0;

            // A new document starts as single-channel photon mode with a 24 MHz clock and 1 MHz
            // sampling rate; these two rates set the tick-to-bin ratio, 24 ticks per bin, used
            // when m_nDuration is recomputed.
            this.m_nChannelMode = 1;
            this.m_nSamplingMode = 0;
            this.m_nClockFrequency = 24000000;
            this.m_nSamplingFrequency = 1000000;

            // Defaults for 2d image data.
            // 2D图像数据的默认值。
            this.m_bDisplayTraceAvailable = 0;
            this.m_rDisplayTime = null;
            this.m_rDisplayTrace1 = null;
            this.m_rDisplayTrace2 = null;
            this.m_nDisplayTraceLength = 0;
            this.m_rDisplayTraceZoom = 1.0f;
            this.m_nDisplayTraceResolution = 500;
            this.m_rDisplayTraceInterval = 0.0f;
            this.m_rDisplayTraceRangeStart = 0.0f;
            this.m_rDisplayTraceRangeMin = 10000.0f;
            this.m_rDisplayTraceRangeMax = 0.0f;
            this.m_rDisplayTraceRangeAve1 = 0.0f;
            this.m_rDisplayTraceRangeAve2 = 0.0f;
            // 3 enables both channel bits of the display trace.
            this.m_nDisplayTraceChannelMode = 3;
            this.m_bDisplayTraceLinX = 1;
            this.m_bDisplayTraceLinY = 1;

            // Defaults for FCS plots.
            // 默认的相关图设置。
            this.m_rCorrelationLagTime = null;
            this.m_nCorrelationLagIndex = null;
            this.m_rCorrelationValue1 = null;
            this.m_rCorrelationValue2 = null;
            this.m_rCorrelationValueX = null;
            this.m_rCorrelationError1 = null;
            this.m_rCorrelationError2 = null;
            this.m_rCorrelationErrorX = null;
            this.m_rTrendCorrFreq = null;
            this.m_rTrendCorrListA = null;
            this.m_rTrendCorrListB = null;
            this.m_rTrendCorrEval1 = 0.0;
            this.m_rTrendCorrEval2 = 0.0;
            this.m_rTrendCorrEvalX = 0.0;
            this.m_sConfigFileName = "";
            this.m_bInteractive = 1;

            this.m_nCorrelationLength = 0;
            // 7 enables channel 1, channel 2 and the X curve both for computing and for
            // displaying.
            this.m_nCorrelationChannelMode = 7;
            this.m_bCorrelationSelected = 0;
            this.m_rCorrelationFirstPoint = 0.0;
            this.m_rCorrelationSecondPoint = 1.0;
            this.m_nCorrelationDisplayChannelMode = 7;
            this.m_nCorrelationMTBase = 2;
            this.m_nCorrelationMTSteps = 10;
            this.m_nDetrendMode = 2;
            this.m_rDetrendFrequency = 2.0;
            this.m_rCurrDetFrequencyA = 2.0;
            this.m_rCurrDetFrequencyB = 2.0;
            this.m_nCorrelationFrequency = 100000;
            this.m_nEvalCorrFrequency = 2000;
            this.m_nCurrCorrFrequency = 100000;
            this.m_nEvalDepth = 4;
            this.m_nEvalOffset = 0;
            this.m_bEvalNorm = 1;
            this.m_bEvalSym = 0;
            this.m_nEvalSteps = 9;
            // Each trial detrending frequency is the previous one divided by √2, so two steps
            // halve it.
            this.m_rEvalFactor = Math.Sqrt(2.0);
            this.m_nEvalModel = 6;
            this.m_nTrendCorrBestA = -1;
            this.m_nTrendCorrBestB = -1;
            this.m_nTrendCorrCurrent = -1;
            this.m_bCorrParaChecked = 0;

            // Defaults for Intensity Time Trace.
            // 强度时间轨迹的默认值。
            this.m_rIntCorrTime = null;
            this.m_rIntCorrCPMTrace1 = null;
            this.m_rIntCorrCPMTrace2 = null;
            this.m_rIntCorrCPMTraceX = null;
            this.m_rIntCorrIntTrace1 = null;
            this.m_rIntCorrIntTrace2 = null;
            this.m_rIntCorrCPS1Int1 = 0.0;
            this.m_rIntCorrCPS2Int1 = 0.0;
            this.m_rIntCorrCPS1Int2 = 0.0;
            this.m_rIntCorrCPS2Int2 = 0.0;
            // Writes into the arrays created by Initialize instead of allocating, which is why
            // Initialize must come first.
            for (uint i = 0; i < 4; i++)
            {
                m_rIntCorrG1ave[i] = 0; m_rIntCorrG2ave[i] = 0; m_rIntCorrGXave[i] = 0;
                m_rIntCorrG1std[i] = 0; m_rIntCorrG2std[i] = 0; m_rIntCorrGXstd[i] = 0;
            }
            this.m_rIntCorrInt1Pt1 = 0.0;
            this.m_rIntCorrInt1Pt2 = 1.0;
            this.m_rIntCorrInt2Pt1 = 0.0;
            this.m_rIntCorrInt2Pt2 = 1.0;

            // These read m_rDetrendFrequency and m_nCorrelationFrequency, which are set earlier in
            // this method; moved above those assignments they would copy the previous document's
            // values.
            this.m_rIntCorrAveFreq = this.m_rDetrendFrequency;
            this.m_rIntCorrTraceFreq = this.m_rDetrendFrequency * 10.0;
            this.m_nIntCorrSamplingFreq = this.m_nCorrelationFrequency;
            this.m_nIntCorrTraceLength = 0;

            this.m_rIntCorrBGOffset1 = 0.0;
            this.m_rIntCorrBGExpAmp1 = 0.0;
            // With zero amplitude the background model has no exponential part, so the 0.01 rate
            // has no effect until an amplitude is set.
            this.m_rIntCorrBGExpRate1 = 0.01;
            this.m_rIntCorrBGOffset2 = 0.0;
            this.m_rIntCorrBGExpAmp2 = 0.0;
            this.m_rIntCorrBGExpRate2 = 0.01;
            this.m_rIntCorrXTalk12 = 0.0;
            this.m_rIntCorrXTalk21 = 0.0;
            this.m_nIntCorrNOFCh1 = 1;
            this.m_nIntCorrNOFCh2 = 1;

            // All correction factors start at 1.0, meaning no correction.
            this.m_rIntCorrFactorBg1 = 1.0;
            this.m_rIntCorrFactorBg2 = 1.0;
            this.m_rIntCorrFactorBgX = 1.0;
            this.m_rIntCorrFactorBl1 = 1.0;
            this.m_rIntCorrFactorBl2 = 1.0;
            this.m_rIntCorrFactorBlX = 1.0;
            this.m_rIntCorrFactorCt1 = 1.0;
            this.m_rIntCorrFactorCt2 = 1.0;
            this.m_rIntCorrFactorCtX = 1.0;
            this.m_rIntCorrFactor1 = 1.0;
            this.m_rIntCorrFactor2 = 1.0;
            this.m_rIntCorrFactorX = 1.0;

            // Defaults for data fitting.
            // 数据拟合的默认值。
            this.m_bFitted1 = 0;
            this.m_bFitted2 = 0;
            this.m_bFittedX = 0;
            this.m_nFitModelNo = 0;
            this.m_nFitNoOfParas = 0;
            this.m_nFitModus = 0;
            this.m_rFitChiSq1 = 0.0;
            this.m_rFitChiSq2 = 0.0;
            this.m_rFitChiSqX = 0.0;
            this.m_rFitRSqAdj1 = 0.0;
            this.m_rFitRSqAdj2 = 0.0;
            this.m_rFitRSqAdjX = 0.0;
            this.m_rFitParaValue1 = null;
            this.m_rFitParaValue2 = null;
            this.m_rFitParaValueX = null;
            this.m_rFitParaValue1B = null;
            this.m_rFitParaValue2B = null;
            this.m_rFitParaValueXB = null;
            this.m_rFitParaConf1 = null;
            this.m_rFitParaConf2 = null;
            this.m_rFitParaConfX = null;
            this.m_rFitParaLower1 = null;
            this.m_rFitParaLower2 = null;
            this.m_rFitParaLowerX = null;
            this.m_rFitParaUpper1 = null;
            this.m_rFitParaUpper2 = null;
            this.m_rFitParaUpperX = null;
            this.m_bFitParaFixed1 = null;
            this.m_bFitParaFixed2 = null;
            this.m_bFitParaFixedX = null;
            this.m_bFitParaFixed1B = null;
            this.m_bFitParaFixed2B = null;
            this.m_bFitParaFixedXB = null;
            this.m_bFitParaChange1B = null;
            this.m_bFitParaChange2B = null;
            this.m_bFitParaChangeXB = null;
            this.m_rFitCorrelation1 = null;
            this.m_rFitCorrelation2 = null;
            this.m_rFitCorrelationX = null;
            this.m_nFitFirst = 0;
            this.m_nFitSecond = 0;

            this.m_nAnnotation = (Byte)' ';
            this.m_bFCSSplitFile = 1;
            this.m_nFCSGinf = 0;
            this.m_nFCSLagUnit = 1;

            this.m_rSpikesLevel = 1.0;
            this.m_rIntWindow = 0.01;
            this.m_rCutOffLength = 5.0;


            // Force a garbage collection to limit the fragmentation.
            // 强制进行垃圾收集以限制碎片。
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();

            // Reset Stop Request.
            // 重置停止请求。
            m_bRequestStop = 0;

            return 1;
        }

        /// <summary>
        /// Converts a null-terminated UTF-16 string into a new null-terminated byte string in the
        /// system ANSI code page (code page 0) by calling WideCharToMultiByte twice, first for the
        /// size and then for the conversion; returns null for a null input or a failed conversion.
        /// </summary>
        public unsafe Byte* WCharToChar(char* s)
        {
            if (s == null)
            {
                return null;
            }
            Byte* result;
            int written;
            int size;
            int n = 0;
            // Counts characters up to the terminator; the count is passed explicitly to
            // WideCharToMultiByte, so the terminator is not converted and is appended by hand
            // below.
            while (s[n] != 0)
            {
                n++;
            }
            // An empty input still returns a buffer, one byte long and holding just the
            // terminator, from Module1.yv(1).
            if (n == 0)
            {
                result = (Byte*)Module1.yv(1);
                result[0] = 0;
                return result;
            }
            // With a null output buffer and size 0, WideCharToMultiByte writes nothing and returns
            // the number of bytes the conversion needs; 0 means the call failed.
            size = Module1.WideCharToMultiByte(0, 0, s, n, null, 0, null, null);
            if (size == 0)
            {
                return null;
            }
            // One byte more than the converted size leaves room for the terminator; "ab" in a
            // single-byte code page needs size 2 and a 3-byte buffer ending in 0.
            result = (Byte*)Module1.yv((uint)(size + 1));
            written = Module1.WideCharToMultiByte(0, 0, s, n, result, size, null, null);
            if (written == 0)
            {
                Module1.yw(result);
                return null;
            }
            // WideCharToMultiByte does not terminate the output when given an explicit character
            // count, so the terminator is written at index size.
            result[size] = 0;
            return result;
        }

        /// <summary>
        /// Builds a managed string from the characters up to the first null character.
        /// </summary>
        public unsafe string WCharToString(char* input)
        {
            return new string(input);
        }

        // Hard-coded import of un-identifiable rawdata file
        // 不可识别的原始数据文件的硬编码导入
        public unsafe int ImportRaw(string filename)
        {
            // Imports one file through AppendRaw, marks whether that succeeded, drops the raw
            // import buffer, optionally converts time mode to photon mode and rebuilds the display
            // trace; returns 1 on success and 0 on failure.
            uint i;
            int retVal = 1;

            // reset the length of the imported data array
            // 重置导入的数据数组的长度
            m_nImportedLength = 0;
            // Old FCS, fractal and PCH results no longer match the new data, so their flags are
            // cleared before anything is read.
            m_bProcessedFCS = 0;
            m_bProcessedFractal = 0;
            m_bProcessedPCH = 0;

            m_bProcessing = 1;
            this.m_cImportRawPath = filename;
            // With a list length of 1 the loop below runs once, for index 0.
            this.m_nImportRawListLength = 1;

            this.m_bImportedAvailable = 0;

            i = 0;
            do
            {
                // Once retVal is 0 the && skips AppendRaw for every later index, so one failure
                // stops the import and the result stays 0; with three entries and a failure at
                // index 1, index 2 is never appended.
                if (retVal != 0 && this.AppendRaw(i, filename) != 0)
                {
                    retVal = 1;
                }
                else
                {
                    retVal = 0;
                }
                i++;
            } while (i < this.m_nImportRawListLength);

            // The flag says whether the import succeeded.
            this.m_bImportedAvailable = retVal;
            // The raw byte buffer is not kept after the AppendRaw loop; the conversion and display
            // steps below run without it.
            Module1.yw(this.m_nImportedWholeStream);
            this.m_nImportedWholeStream = null;

            // Automatic time to photon mode transformation
            // 自动的时间到光子模式的转换
            if (this.m_bFAAutoConvert != 0 && this.m_nSamplingMode == 1)
            {
                // Only runs when the imported data are in time mode; data already in photon mode
                // are left alone.
                this.OnTransformrawdataTimetophotonmode();
            }


            // The display trace is rebuilt even when the import failed, so it always matches
            // whatever stream data the object now holds.
            this.GenerateDisplayTrace(1.0f);
            this.DisplayTraceRangeAndStatistics(0.0f);

            this.m_bProcessing = 0;

            return retVal;
        }

        // Calculates the min and max of the correlation display region.
        // 计算相关显示区域的最小值和最大值。
        public void DisplayCorrelationStatistics()
        {
            // Recomputes m_rCorrelationRangeMin and m_rCorrelationRangeMax over every correlation
            // point of each curve that is both computed and displayed; does nothing before FCS
            // processing has run.
            uint i;
            if (this.m_bProcessedFCS != 0)
            {
                // The sentinels start inverted, with min above max. If no enabled channel supplies
                // a value, they stay inverted and the fallback below gives the default range.
                this.m_rCorrelationRangeMax = -100000.0;
                this.m_rCorrelationRangeMin = 100000.0;
                // One pass over the points covers all three curves, so a point's channel 1,
                // channel 2 and X values are checked together before moving on.
                for (i = 0; i < this.m_nCorrelationLength; i++)
                {
                    // A curve counts only if its bit is set in both masks; with the defaults 7 and
                    // 7 all three curves set the range, so channel 1 values 1.0 and 1.2 and
                    // channel 2 values 0.9 and 1.1 give 0.9 to 1.2.
                    if ((this.m_nCorrelationChannelMode & 1) != 0 && (this.m_nCorrelationDisplayChannelMode & 1) != 0)
                    {
                        // Adjust if (value < min) then set = min
                        // 调整if（值<min），则set= min
                        if (this.m_rCorrelationValue1[i]
                                < this.m_rCorrelationRangeMin)
                        {
                            this.m_rCorrelationRangeMin =
                                    this.m_rCorrelationValue1[i];
                        }
                        // Adjust if (value > max) then set = max
                        // 调整if（value> max），则set = max
                        if (this.m_rCorrelationValue1[i]
                                > this.m_rCorrelationRangeMax)
                        {
                            this.m_rCorrelationRangeMax =
                                    this.m_rCorrelationValue1[i];
                        }
                    }

                    if ((this.m_nCorrelationChannelMode & 2) != 0 && (this.m_nCorrelationDisplayChannelMode & 2) != 0)
                    {
                        // Adjust if (value < min) then set = min
                        // 调整if（值<min），则set= min
                        if (this.m_rCorrelationValue2[i]
                                < this.m_rCorrelationRangeMin)
                        {
                            this.m_rCorrelationRangeMin =
                                    this.m_rCorrelationValue2[i];
                        }
                        // Adjust if (value > max) then set = max
                        // 调整if（value> max），则set = max
                        if (this.m_rCorrelationValue2[i]
                                > this.m_rCorrelationRangeMax)
                        {
                            this.m_rCorrelationRangeMax =
                                    this.m_rCorrelationValue2[i];
                        }
                    }

                    if ((this.m_nCorrelationChannelMode & 4) != 0 && (this.m_nCorrelationDisplayChannelMode & 4) != 0)
                    {
                        // Adjust if (value < min) then set = min
                        // 调整if（值<min），则set= min
                        if (this.m_rCorrelationValueX[i]
                                < this.m_rCorrelationRangeMin)
                        {
                            this.m_rCorrelationRangeMin =
                                    this.m_rCorrelationValueX[i];
                        }
                        // Adjust if (value > max) then set = max
                        // 调整if（value> max），则set = max
                        if (this.m_rCorrelationValueX[i]
                                > this.m_rCorrelationRangeMax)
                        {
                            this.m_rCorrelationRangeMax =
                                    this.m_rCorrelationValueX[i];
                        }
                    }
                }
                // In case no data are available or min = max,
                // 如果没有数据可用或min = max，
                // then create a default range.
                // 然后创建一个默认范围。
                if (this.m_rCorrelationRangeMin >= this.m_rCorrelationRangeMax)
                {
                    // A flat curve is widened by 10 percent of its value on each side, so a value
                    // of 2.0 becomes the range 1.8 to 2.2 and -2.0 the range -2.2 to -1.8.
                    double margin = this.m_rCorrelationRangeMin > this.m_rCorrelationRangeMax ? 0.0 : Math.Abs(this.m_rCorrelationRangeMax) * 0.1;
                    this.m_rCorrelationRangeMin = this.m_rCorrelationRangeMax - margin;
                    this.m_rCorrelationRangeMax = this.m_rCorrelationRangeMax + margin;
                    // A zero value, or no value at all, cannot be widened by a factor, so a fixed
                    // range of ±0.1 is used instead.
                    if (margin == 0.0)
                    {
                        this.m_rCorrelationRangeMin = -0.1;
                        this.m_rCorrelationRangeMax = 0.1;
                    }
                }
            }
        }

        // Deletes FCS data selected by the user in the rawdata display panel.
        // 删除用户在原始数据显示面板中选择的FCS数据。
        public void OnTransformrawdataDeleteselected(double first, double second)
        {
            // Removes the span between the fractions first and second, in either order, from every
            // enabled channel; in time mode the fractions index the bins, in photon mode they
            // scale m_nDuration into clock ticks.
            m_bProcessing = 1;

            UInt64 start;

            if (m_nSamplingMode == 1)
            {
                if ((m_nChannelMode & 1) != 0)
                {
                    UInt64 removed, i;
                    if (first < second)
                    {
                        // Time mode: the cut runs from floor(length × lower) to floor(length ×
                        // upper − 1) inclusive. With 1000 bins, first 0.2 and second 0.5, start is
                        // 200 and 499 − 200 + 1 = 300 bins are removed, leaving 700.
                        start = (UInt64)(m_nStreamLengthTM1 * first);
                    }
                    else
                    {
                        start = (UInt64)(m_nStreamLengthTM1 * second);
                    }
                    double upper;
                    if (first < second)
                    {
                        upper = second;
                    }
                    else
                    {
                        upper = first;
                    }
                    removed = (UInt64)((double)m_nStreamLengthTM1 * upper - 1.0) - start + 1;
                    m_nStreamLengthTM1 -= removed;

                    UInt32[] buffer;
                    // The kept bins are copied into a temporary array and then into a fresh stream
                    // array of the new length; bins past the cut move down by the removed count.
                    buffer = new UInt32[(uint)m_nStreamLengthTM1];
                    for (i = 0; i < start; i++)
                    {
                        buffer[i] = m_nStreamTM1[i];
                    }
                    for (i = start; i < m_nStreamLengthTM1; i++)
                    {
                        buffer[i] = m_nStreamTM1[i + removed];
                    }
                    m_nStreamTM1 = new UInt32[(uint)m_nStreamLengthTM1];
                    for (i = 0; i < m_nStreamLengthTM1; i++)
                    {
                        m_nStreamTM1[i] = buffer[i];
                    }
                    // Duration is rebuilt from the remaining bins; with both channels enabled
                    // channel 2 runs last, so its length sets the final value.
                    m_nDuration = m_nClockFrequency * m_nStreamLengthTM1 / m_nSamplingFrequency;
                }

                if ((m_nChannelMode & 2) != 0)
                {
                    UInt64 removed, i;
                    if (first < second)
                    {
                        start = (UInt64)(m_nStreamLengthTM2 * first);
                    }
                    else
                    {
                        start = (UInt64)(m_nStreamLengthTM2 * second);
                    }
                    double upper;
                    if (first < second)
                    {
                        upper = second;
                    }
                    else
                    {
                        upper = first;
                    }
                    removed = (UInt64)((double)m_nStreamLengthTM2 * upper - 1.0) - start + 1;
                    m_nStreamLengthTM2 -= removed;

                    UInt32[] buffer;
                    buffer = new UInt32[(uint)m_nStreamLengthTM2];
                    for (i = 0; i < start; i++)
                    {
                        buffer[i] = m_nStreamTM2[i];
                    }
                    for (i = start; i < m_nStreamLengthTM2; i++)
                    {
                        buffer[i] = m_nStreamTM2[i + removed];
                    }
                    m_nStreamTM2 = new UInt32[(uint)m_nStreamLengthTM2];
                    for (i = 0; i < m_nStreamLengthTM2; i++)
                    {
                        m_nStreamTM2[i] = buffer[i];
                    }
                    m_nDuration = m_nClockFrequency * m_nStreamLengthTM2 / m_nSamplingFrequency;
                }
            }
            else
            {
                // Photon mode: the cut is made on the time axis, start and end being ticks from
                // the first photon; photons inside the span are dropped and later gaps are joined
                // so every later photon moves earlier by end − start.
                UInt64 end, index, next, removed, i, sum;
                double lower;
                if (first < second)
                {
                    lower = first;
                }
                else
                {
                    lower = second;
                }
                // For example a duration of 25 ticks with fractions 0.28 and 0.68 gives start 7
                // and end 17.
                start = (UInt64)(m_nDuration * lower);
                double upper;
                if (first < second)
                {
                    upper = second;
                }
                else
                {
                    upper = first;
                }
                end = (UInt64)(m_nDuration * upper);
                index = 0;
                UInt32[] buffer;

                if ((m_nChannelMode & 1) != 0)
                {
                    // Entry 0 is read before any bounds check, so an enabled channel needs at
                    // least one photon. The walk stops at the first photon whose running time
                    // exceeds start.
                    sum = m_nStreamPM1[0];
                    if (sum <= start)
                    {
                        while (index < m_nStreamLengthPM1 - 1)
                        {
                            index++;
                            sum = sum + m_nStreamPM1[index];
                            if (sum > start)
                            {
                                break;
                            }
                        }
                    }
                    // The arithmetic is unsigned: start − sum wraps, and the cast to uint keeps
                    // the low 32 bits, so the entry is reduced by sum − start to the ticks from
                    // the previous photon up to start. With gaps 5,5,5,5,5 and start 7, entry 1
                    // becomes 2.
                    m_nStreamPM1[index] = (uint)(m_nStreamPM1[index] + (start - sum));
                    // next is the first entry that can be removed; the shortened entry before it
                    // is kept and absorbs the time left over after the cut.
                    next = index + 1;
                    if (sum < end)
                    {
                        while (index < m_nStreamLengthPM1 - 1)
                        {
                            index++;
                            sum = sum + m_nStreamPM1[index];
                            if (sum >= end)
                            {
                                break;
                            }
                        }
                    }
                    // The gap from end to the first photon at or past end is added to the
                    // shortened entry. Continuing the example, the walk stops at index 3 with sum
                    // 20, so entry 1 becomes 2 + 3 = 5.
                    m_nStreamPM1[next - 1] = (uint)(sum - end) + m_nStreamPM1[next - 1];
                    // If no photon lies at or past end, the walk ran out of entries and the joined
                    // gap is set to 0.
                    if (sum < end)
                    {
                        m_nStreamPM1[next - 1] = 0;
                    }
                    // Entries next through index are dropped: in the example entries 2 and 3,
                    // leaving gaps 5,5,5, so the photons that were at 20 and 25 now sit at 10 and
                    // 15.
                    removed = index - next + 1;
                    m_nStreamLengthPM1 = m_nStreamLengthPM1 - removed;
                    buffer = new UInt32[(uint)m_nStreamLengthPM1];
                    for (i = 0; i < next; i++)
                    {
                        buffer[i] = m_nStreamPM1[i];
                    }
                    for (i = next; i < m_nStreamLengthPM1; i++)
                    {
                        buffer[i] = m_nStreamPM1[i + removed];
                    }
                    m_nStreamPM1 = new UInt32[(uint)m_nStreamLengthPM1];
                    for (i = 0; i < m_nStreamLengthPM1; i++)
                    {
                        m_nStreamPM1[i] = buffer[i];
                    }
                }
                index = 0;
                if ((m_nChannelMode & 2) != 0)
                {
                    sum = m_nStreamPM2[0];
                    if (sum <= start)
                    {
                        while (index < m_nStreamLengthPM2 - 1)
                        {
                            index++;
                            sum = sum + m_nStreamPM2[index];
                            if (sum > start)
                            {
                                break;
                            }
                        }
                    }
                    m_nStreamPM2[index] = (uint)(m_nStreamPM2[index] + (start - sum));
                    next = index + 1;
                    if (sum < end)
                    {
                        while (index < m_nStreamLengthPM2 - 1)
                        {
                            index++;
                            sum = sum + m_nStreamPM2[index];
                            if (sum >= end)
                            {
                                break;
                            }
                        }
                    }
                    m_nStreamPM2[next - 1] = (uint)(sum - end) + m_nStreamPM2[next - 1];
                    if (sum < end)
                    {
                        m_nStreamPM2[next - 1] = 0;
                    }
                    removed = index - next + 1;
                    m_nStreamLengthPM2 = m_nStreamLengthPM2 - removed;
                    buffer = new UInt32[(uint)m_nStreamLengthPM2];
                    for (i = 0; i < next; i++)
                    {
                        buffer[i] = m_nStreamPM2[i];
                    }
                    for (i = next; i < m_nStreamLengthPM2; i++)
                    {
                        buffer[i] = m_nStreamPM2[i + removed];
                    }
                    m_nStreamPM2 = new UInt32[(uint)m_nStreamLengthPM2];
                    for (i = 0; i < m_nStreamLengthPM2; i++)
                    {
                        m_nStreamPM2[i] = buffer[i];
                    }
                }
                // The duration shrinks by the cut span, 25 − 10 = 15 ticks in the example, and is
                // applied once after both channels are edited.
                m_nDuration = m_nDuration - (end - start);
            }
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
            m_bProcessing = 0;
        }

        // Deletes a selected channel.
        // 删除选定的通道。
        public void OnTransformrawdataDeletechannels(uint channel)
        {
            // channel 0 removes channel 1 and channel 1 removes channel 2; any other value changes
            // nothing but the processing flag and a collection.
            this.m_bProcessing = 1;
            if (channel == 0)
            {
                // Only channel 2 remains, so both the data mask and the correlation mask become 2,
                // which also disables the X curve.
                this.m_nChannelMode = 2;
                this.m_nCorrelationChannelMode = 2;
                if (this.m_nSamplingMode == 1)
                {
                    this.m_nStreamTM1 = null;
                    this.m_nStreamLengthTM1 = 0;
                }
                else
                {
                    this.m_nStreamPM1 = null;
                    this.m_nStreamLengthPM1 = 0;
                }
                // The display trace of the removed channel is dropped as well; only the stream of
                // the current sampling mode is cleared, the other mode's array for that channel is
                // left as it was.
                this.m_rDisplayTrace1 = null;
            }
            else if (channel == 1)
            {
                this.m_nChannelMode = 1;
                this.m_nCorrelationChannelMode = 1;
                if (this.m_nSamplingMode == 1)
                {
                    this.m_nStreamTM2 = null;
                    this.m_nStreamLengthTM2 = 0;
                }
                else
                {
                    this.m_nStreamPM2 = null;
                    this.m_nStreamLengthPM2 = 0;
                }
                this.m_rDisplayTrace2 = null;
            }
            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
            this.m_bProcessing = 0;
        }

        // Transform Raw and Time Mode-data from Photon to Time mode
        // 将原始和时间模式数据从Photon转换为Time模式
        public int OnTransformrawdataPhotontotimemode(uint frequency, int deletePMdata,
                double first, double second)
        {
            // In time mode rebins the existing bins to frequency; otherwise builds time-mode bins
            // from the photon gaps, and with deletePMdata nonzero drops the photon data and
            // switches to time mode. Returns 1 on success and 0 when an allocation fails.
            m_bProcessing = 1;

            UInt64 binSize, newLength, length, i, j, offset, index;
            int arrayLength;
            UInt32[] buffer;
            UInt32 count, sum;
            double clock, threshold;

            // Rebin time mode data to the new frequency
            // 将时间模式数据重新分档为新的频率
            if (this.m_nSamplingMode == 1)
            {
                // Calculate length of the rebinned time mode rawdata
                // 计算重新分档后的时间模式原始数据的长度
                binSize = (UInt64)((double)this.m_nSamplingFrequency / (double)frequency + 0.5);
                // Every whole output bin is kept; a trailing partial bin is never read.
                // One shared buffer holds the sums for both channels. It is sized from channel 1
                // when it is in use, else from channel 2.
                newLength = ((this.m_nChannelMode & 1) != 0 ? this.m_nStreamLengthTM1 : this.m_nStreamLengthTM2) / binSize;
                // binSize is the rounded ratio of old to new rate: 1,000,000 Hz to 1000 Hz gives
                // 1000, and 5,500,500 input bins give 5500 output bins, the last 500 input bins
                // being dropped.
                arrayLength = (int)newLength;
                buffer = new UInt32[arrayLength];
                if (buffer == null)
                {
                    this.m_bProcessing = 0;
                    return 0;
                }
                // Check if bit 1 is set
                // 检查是否设置了第1位
                if ((this.m_nChannelMode & 1) != 0)
                {
                    // Each output bin is the UInt32 sum of binSize consecutive input bins,
                    // starting at offset i × binSize.
                    for (i = 0; i < newLength; i++)
                    {
                        offset = i * binSize;
                        buffer[i] = this.m_nStreamTM1[offset];
                        for (j = 1; j < binSize; j++)
                        {
                            buffer[i] = this.m_nStreamTM1[offset + j] + buffer[i];
                        }
                    }
                    this.m_nStreamTM1 = null;
                    System.GC.Collect();
                    System.GC.WaitForFullGCComplete();
                    // The old array reference is dropped and collected before the new one is made,
                    // so the old and new stream arrays are not both held alongside the shared
                    // buffer.
                    this.m_nStreamTM1 = new UInt32[arrayLength];
                    if (this.m_nStreamTM1 == null)
                    {
                        this.m_bProcessing = 0;
                        return 0;
                    }
                    this.m_nStreamLengthTM1 = newLength;
                    for (i = 0; i < newLength; i++)
                    {
                        this.m_nStreamTM1[i] = buffer[i];
                    }
                }

                // Check if bit 2 is set
                // 检查是否设置了第2位
                if ((this.m_nChannelMode & 2) != 0)
                {
                    // The same buffer is reused for channel 2, overwriting channel 1's sums, which
                    // by now have been copied into the new stream array.
                    for (i = 0; i < newLength; i++)
                    {
                        offset = i * binSize;
                        buffer[i] = this.m_nStreamTM2[offset];
                        for (j = 1; j < binSize; j++)
                        {
                            buffer[i] = this.m_nStreamTM2[offset + j] + buffer[i];
                        }
                    }
                    this.m_nStreamTM2 = null;
                    System.GC.Collect();
                    System.GC.WaitForFullGCComplete();
                    this.m_nStreamTM2 = new UInt32[arrayLength];
                    if (this.m_nStreamTM2 == null)
                    {
                        this.m_bProcessing = 0;
                        return 0;
                    }
                    this.m_nStreamLengthTM2 = newLength;
                    for (i = 0; i < newLength; i++)
                    {
                        this.m_nStreamTM2[i] = buffer[i];
                    }
                }

                // Update the time mode data in order to keep synchron with the new frequency
                // 更新时间模式数据，使之与新的频率同步
                this.m_nSamplingFrequency = frequency;
                System.GC.Collect();
                System.GC.WaitForFullGCComplete();
                this.m_bProcessing = 0;
                return 1;
            }

            // A time bin spans clock / frequency ticks and the bin count is the rounded duration ×
            // frequency / clock; with a 24 MHz clock and 1000 Hz each bin is 24,000 ticks, and
            // 48,000,000 ticks give 2000 bins.
            clock = (double)this.m_nClockFrequency;

            // Calculate threshold
            // 计算阈值
            threshold = clock / frequency;

            // Calculate length of the transform time mode rawdata file(photon/time)
            // 计算变换时间模式的原始数据文件(光子/时间)
            length = (UInt64)((double)(this.m_nDuration * frequency) / clock + 0.5);

            // Both channels get the same number of bins, derived from the shared duration; an
            // allocation failure returns 0 and leaves any channel handled earlier already
            // replaced.
            if ((this.m_nChannelMode & 1) != 0)
            {
                try
                {
                    this.m_nStreamTM1 = new UInt32[(int)length];
                }
                catch (System.OutOfMemoryException)
                {
                    this.m_nStreamTM1 = null;
                }
                if (this.m_nStreamTM1 == null)
                {
                    this.m_bProcessing = 0;
                    return 0;
                }
                this.m_nStreamLengthTM1 = length;
                for (i = 0; i < length; i++)
                {
                    this.m_nStreamTM1[i] = 0;
                }
            }

            // Check if bit 2 is set
            // 检查是否设置了第2位
            if ((this.m_nChannelMode & 2) != 0)
            {
                try
                {
                    this.m_nStreamTM2 = new UInt32[(int)length];
                }
                catch (System.OutOfMemoryException)
                {
                    this.m_nStreamTM2 = null;
                }
                if (this.m_nStreamTM2 == null)
                {
                    this.m_bProcessing = 0;
                    return 0;
                }
                this.m_nStreamLengthTM2 = length;
                for (i = 0; i < length; i++)
                {
                    this.m_nStreamTM2[i] = 0;
                }
            }

            index = 0;
            count = 0;
            sum = 0;

            // Split the photon data into little pieces of time data
            // 将光子数据分割成小块的时间数据
            // check the channel 1 to use
            // Check if bit 1 is set
            // 检查要使用的通道1，检查是否设置了位1
            if ((this.m_nChannelMode & 1) != 0)
            {
                for (i = 0; i < this.m_nStreamLengthPM1; i++)
                {
                    ++count;
                    sum = this.m_nStreamPM1[i] + sum;
                    // When the running time passes a bin edge, the bin gets count − 1 because the
                    // current photon belongs to the next bin. With threshold 10 and gaps 3,4,5,25
                    // the photons at 3, 7, 12 and 37 give bin 0 = 2, bin 1 = 1 and bin 2 = 0.
                    if (sum > threshold)
                    {
                        while (index < this.m_nStreamLengthTM1)
                        {
                            this.m_nStreamTM1[index] = count - 1;
                            count = 1;
                            index++;
                            // The inner loop closes one bin per pass and subtracts the rounded bin
                            // width, so a long gap closes several bins; after the first pass count
                            // is 1, so the extra bins get 0.
                            sum = sum - (UInt32)(threshold + 0.5);
                            if (!(sum > threshold))
                            {
                                break;
                            }
                        }
                    }
                }
                // Bins left after the last photon repeat the previous value. When no bin was
                // written, the photons counted so far fill the first bin and the rest stay empty.
                while (index < this.m_nStreamLengthTM1)
                {
                    if (index == 0)
                    {
                        this.m_nStreamTM1[0] = count;
                        break;
                    }
                    this.m_nStreamTM1[index] = this.m_nStreamTM1[index - 1];
                    index++;
                }

                // With deletePMdata 0 the photon data and photon mode stay in place and the time
                // bins are an extra copy, which OnTransformrawdataRemovespikes relies on.
                if (deletePMdata != 0)
                {
                    this.m_nStreamPM1 = null;
                    this.m_nStreamLengthPM1 = 0;
                    this.m_nSamplingMode = 1;
                    this.m_nSamplingFrequency = frequency;
                }
            }

            // The counters are reset so channel 2 is binned from its own first photon with a fresh
            // running time.
            index = 0;
            count = 0;
            sum = 0;
            // check the channel 2 to use
            // Check if bit 2 is set
            // 检查要使用的通道2，检查位2是否被设置
            if ((this.m_nChannelMode & 2) != 0)
            {
                for (i = 0; i < this.m_nStreamLengthPM2; i++)
                {
                    count++;
                    sum = this.m_nStreamPM2[i] + sum;
                    if (sum > threshold)
                    {
                        while (index < this.m_nStreamLengthTM2)
                        {
                            this.m_nStreamTM2[index] = count - 1;
                            count = 1;
                            index++;
                            sum = sum - (UInt32)(threshold + 0.5);
                            if (!(sum > threshold))
                            {
                                break;
                            }
                        }
                    }
                }
                while (index < this.m_nStreamLengthTM2)
                {
                    if (index == 0)
                    {
                        this.m_nStreamTM2[0] = count;
                        break;
                    }
                    this.m_nStreamTM2[index] = this.m_nStreamTM2[index - 1];
                    index++;
                }

                // Mode and frequency change only when the photon data are dropped; with both
                // channels enabled they are set after channel 1 and set again to the same values
                // here.
                if (deletePMdata != 0)
                {
                    this.m_nStreamPM2 = null;
                    this.m_nStreamLengthPM2 = 0;
                    this.m_nSamplingMode = 1;
                    this.m_nSamplingFrequency = frequency;
                }
            }

            System.GC.Collect();
            System.GC.WaitForFullGCComplete();
            this.m_bProcessing = 0;
            return 1;
        }

        // Removes intensity spikes from the currently selected rawdata.
        // 去除当前选择的原始数据中的强度尖峰。
        public int OnTransformrawdataRemovespikes()
        {
            // Works on photon data: time-mode data are first converted to photon mode, spikes are
            // cut from the photon gaps via OnTransformrawdataDeleteselected, and the data are
            // converted back to time mode at the old frequency. Returns 1 on success and 0 if a
            // conversion fails.
            m_bProcessing = 1;
            UInt64 position, windowStart, spikeStart, spikeEnd, length, twoWindows;
            UInt64 sumBefore, sumAfter;
            UInt32 binWindow, frequency, k;
            double contrast, scale;
            int rising, falling;
            long shift;

            // What is the current sampling mode
            // 现在的采样模式是什么
            UInt32 previousMode = m_nSamplingMode;

            // What is the current Sampling Frequency
            // 现在的采样频率是什么
            UInt32 previousFrequency = m_nSamplingFrequency;

            // If time mode then transform to photon mode
            // 如果时间模式则转换为光子模式
            if (previousMode == 1 && this.OnTransformrawdataTimetophotonmode() == 0)
            {
                this.m_bProcessing = 0;
                return 0;
            }
            // Transform to a proper sampling mode
            // 转换为适当的采样模式
            frequency = (uint)(10.0 / this.m_rIntWindow + 0.5);
            // The scan rate gives 10 bins per window, capped at the current sampling rate: the
            // default window 0.01 gives 1000, while a window of 1e-6 gives 10,000,000, which is
            // capped to 1,000,000.
            if (frequency > m_nSamplingFrequency)
            {
                frequency = m_nSamplingFrequency;
            }
            // Window length in bins, at least 1: 0.01 × 1000 = 10 with the defaults, and 1e-6 ×
            // 1,000,000 rounds to 1.
            binWindow = (uint)(this.m_rIntWindow * frequency + 0.5);
            if (binWindow < 1)
            {
                binWindow = 1;
            }
            // Builds temporary time bins next to the photon data, since deletePMdata is 0; on
            // failure data that started in time mode are rebuilt at the old frequency before
            // returning 0.
            if (this.OnTransformrawdataPhotontotimemode(frequency, 0, 0.0, 1.0) == 0)
            {
                if (previousMode == 1)
                {
                    this.OnTransformrawdataPhotontotimemode(previousFrequency, 1, 0.0, 1.0);
                }
                this.m_bProcessing = 0;
                return 0;
            }

            // Find spikes starting at first position a duration above threshold
            // 寻找尖峰，从第一个位置持续时间超过阈值开始
            windowStart = binWindow;
            // Scanning starts one window in, so the window before the position never reaches below
            // index 0.
            position = windowStart;
            spikeStart = 0;
            spikeEnd = 0;
            rising = 0;
            falling = 0;

            if ((m_nChannelMode & 1) != 0)
            {
                // The loop keeps position + 2 × window below the stream length, so the
                // after-window stays inside the array; length holds the bin count that fractions
                // are later taken of.
                twoWindows = binWindow << 1;
                length = m_nStreamLengthTM1;
                while (position + twoWindows < m_nStreamLengthTM1)
                {
                    sumBefore = 0;
                    sumAfter = 0;
                    for (k = 1; k <= binWindow; k++)
                    {
                        // The before-window covers bins position − window + 1 through position and
                        // the after-window bins position + 1 through position + window.
                        sumBefore = sumBefore + m_nStreamTM1[k - windowStart + position];
                        sumAfter = sumAfter + m_nStreamTM1[k + position];
                    }

                    // Contrast lies between −3 and 3; before 10 and after 30 gives 3 × 20 / 40 =
                    // 1.5, above the default level 1.0. Two empty windows give 0/0, which is NaN,
                    // so neither edge test below passes.
                    contrast = ((double)sumAfter - (double)sumBefore) * 3.0 / (double)(sumAfter + sumBefore);
                    if (contrast >= m_rSpikesLevel)
                    {
                        if (falling == 0)
                        {
                            if (rising == 0)
                            {
                                // A burst opens on the first rising edge, half a window before the
                                // position, and later rising edges do not move its start; a rising
                                // edge inside an open dip closes that dip.
                                spikeStart = position - (binWindow >> 1);
                                rising = 1;
                            }
                        }
                        else
                        {
                            spikeEnd = (binWindow >> 1) + position;
                        }
                    }

                    // A dip opens on a falling edge when nothing is open; a falling edge inside an
                    // open burst sets its end half a window past the position.
                    if (contrast <= -m_rSpikesLevel)
                    {
                        if (falling == 0 && rising == 0)
                        {
                            spikeStart = position - (binWindow >> 1);
                            falling = 1;
                        }
                        else if (rising != 0)
                        {
                            spikeEnd = (binWindow >> 1) + position;
                        }
                    }
                    if (falling == 0 && rising == 0)
                    {
                        position++;
                        continue;
                    }

                    scale = (double)binWindow;
                    // Once an open event is longer than the cutoff in windows (default 5): if it
                    // started within the cutoff of the stream start, everything before that start
                    // is cut; otherwise everything from its start to the end is cut. In that case
                    // position is not advanced.
                    if (((position - spikeStart) / scale) > m_rCutOffLength)
                    {
                        if (spikeStart / scale < m_rCutOffLength)
                        {
                            spikeEnd = spikeStart;
                            spikeStart = 0;
                        }
                        else
                        {
                            spikeEnd = length - 1;
                        }
                    }
                    else
                    {
                        position++;
                    }
                    if (spikeEnd > spikeStart)
                    {
                        // shift is the signed distance from the stream end back to the spike end,
                        // so the scan can resume at the same point after the bins are rebuilt at a
                        // new length.
                        shift = (long)(spikeEnd - length);
                        scale = (double)length;
                        // Sampling mode is photon mode here, so the cut is made on the photon gaps
                        // by time, and it applies to every enabled channel: a spike found in
                        // channel 1 is cut from channel 2 as well.
                        OnTransformrawdataDeleteselected(spikeStart / scale, spikeEnd / scale);
                        if ((m_nChannelMode & 1) != 0)
                        {
                            m_nStreamTM1 = null;
                            m_nStreamLengthTM1 = 0;
                        }
                        if ((m_nChannelMode & 2) != 0)
                        {
                            m_nStreamTM2 = null;
                            m_nStreamLengthTM2 = 0;
                        }
                        // Transform to a proper sampling mode
                        // 转换为适当的采样模式
                        m_nSamplingFrequency = previousFrequency;
                        if (OnTransformrawdataPhotontotimemode(frequency, 0, 0.0, 1.0) == 0)
                        {
                            // If originally in time mode then transform back to time mode
                            // 如果原来是时间模式则转换回时间模式
                            if (previousMode == 1)
                            {
                                this.OnTransformrawdataPhotontotimemode(previousFrequency, 1, 0.0, 1.0);
                            }
                            this.m_bProcessing = 0;
                            return 0;
                        }

                        length = m_nStreamLengthTM1;
                        // The unsigned sum wraps back to length − distance: with 10,000 bins and a
                        // spike ending at 4,020 the shift is −5,980, so after 40 bins are cut the
                        // new length 9,960 puts position at 3,980, just past the cut.
                        position = length + (UInt64)shift;
                        // A cut near the start could put position less than one window in, so it
                        // is raised back to windowStart.
                        if (position < windowStart)
                        {
                            position = windowStart;
                        }

                        spikeStart = 0;
                        spikeEnd = 0;
                        rising = 0;
                        falling = 0;
                    }
                }
            }

            // Find spikes starting at first position a duration above threshold
            // 寻找尖峰，从第一个位置持续时间超过阈值开始
            if ((m_nChannelMode & 2) != 0)
            {
                // Channel 2 is scanned on the bins left after channel 1's cuts, with its own fresh
                // edge state.
                position = windowStart;
                spikeStart = 0;
                spikeEnd = 0;
                rising = 0;
                falling = 0;
                twoWindows = binWindow << 1;
                length = m_nStreamLengthTM2;
                while (position + twoWindows < m_nStreamLengthTM2)
                {
                    sumBefore = 0;
                    sumAfter = 0;
                    for (k = 1; k <= binWindow; k++)
                    {
                        sumBefore = sumBefore + m_nStreamTM2[k - windowStart + position];
                        sumAfter = sumAfter + m_nStreamTM2[k + position];
                    }

                    // Same contrast test as for channel 1, on channel 2 bins.
                    contrast = ((double)sumAfter - (double)sumBefore) * 3.0 / (double)(sumAfter + sumBefore);
                    if (contrast >= m_rSpikesLevel)
                    {
                        if (falling == 0)
                        {
                            if (rising == 0)
                            {
                                spikeStart = position - (binWindow >> 1);
                                rising = 1;
                            }
                        }
                        else
                        {
                            spikeEnd = (binWindow >> 1) + position;
                        }
                    }

                    if (contrast <= -m_rSpikesLevel)
                    {
                        if (falling == 0 && rising == 0)
                        {
                            spikeStart = position - (binWindow >> 1);
                            falling = 1;
                        }
                        else if (rising != 0)
                        {
                            spikeEnd = (binWindow >> 1) + position;
                        }
                    }
                    if (falling == 0 && rising == 0)
                    {
                        position++;
                        continue;
                    }

                    scale = (double)binWindow;
                    if (((position - spikeStart) / scale) > m_rCutOffLength)
                    {
                        if (spikeStart / scale < m_rCutOffLength)
                        {
                            spikeEnd = spikeStart;
                            spikeStart = 0;
                        }
                        else
                        {
                            spikeEnd = length - 1;
                        }
                    }
                    else
                    {
                        position++;
                    }

                    if (spikeEnd > spikeStart)
                    {
                        shift = (long)(spikeEnd - length);
                        scale = (double)length;
                        // As for channel 1, the cut is made on every enabled channel and both
                        // channels are then rebinned.
                        OnTransformrawdataDeleteselected(spikeStart / scale, spikeEnd / scale);
                        if ((m_nChannelMode & 1) != 0)
                        {
                            m_nStreamTM1 = null;
                            m_nStreamLengthTM1 = 0;
                        }
                        if ((m_nChannelMode & 2) != 0)
                        {
                            m_nStreamTM2 = null;
                            m_nStreamLengthTM2 = 0;
                        }
                        // Transform to a proper sampling mode
                        // 转换为适当的采样模式
                        m_nSamplingFrequency = previousFrequency;
                        if (OnTransformrawdataPhotontotimemode(frequency, 0, 0.0, 1.0) == 0)
                        {
                            // If originally in time mode then transform back to time mode
                            // 如果原来是时间模式则转换回时间模式
                            if (previousMode == 1)
                            {
                                this.OnTransformrawdataPhotontotimemode(previousFrequency, 1, 0.0, 1.0);
                            }
                            this.m_bProcessing = 0;
                            return 0;
                        }

                        length = m_nStreamLengthTM2;
                        position = length + (UInt64)shift;
                        if (position < windowStart)
                        {
                            position = windowStart;
                        }

                        spikeStart = 0;
                        spikeEnd = 0;
                        rising = 0;
                        falling = 0;
                    }
                }
            }

            // After scanning for spikes drop the temporary time mode data
            // 扫描尖峰后删除临时的时间模式数据
            if ((m_nChannelMode & 1) != 0)
            {
                m_nStreamTM1 = null;
                m_nStreamLengthTM1 = 0;
            }
            if ((m_nChannelMode & 2) != 0)
            {
                m_nStreamTM2 = null;
                m_nStreamLengthTM2 = 0;
            }

            // Transform to the previous sampling mode
            // 转换为之前的采样模式
            m_nSamplingFrequency = previousFrequency;
            // Data that started in time mode are rebuilt at the old rate with the photon data
            // dropped, which also sets mode 1 again; data that started in photon mode stay photon
            // mode with no time bins.
            if (previousMode == 1 && OnTransformrawdataPhotontotimemode(previousFrequency, 1, 0.0, 1.0) == 0)
            {
                this.m_bProcessing = 0;
                return 0;
            }

            System.GC.Collect();
            System.GC.WaitForFullGCComplete();

            this.m_bProcessing = 0;
            return 1;
        }

        // Determines the number of correlation points and the lag time range.
        // 确定相关点的数量和延迟时间范围。
        public int CorrelationDetermineLength()
        {
            // Builds the lag grid as cascades of 10 equal steps whose width doubles per cascade,
            // adding cascades until the largest lag passes a twentieth of the recording; sets the
            // point count and lag range.
            uint cascades = 0;
            // Base 2 and 10 steps are forced here on every call.
            m_nCorrelationMTBase = 2;
            m_nCorrelationMTSteps = 10;
            uint step;
            // The first lag is one bin in microseconds: 100000 Hz gives 10 µs.
            double lag = 1e+06 / m_nCurrCorrFrequency;
            m_rCorrelationLagMin = lag;
            m_rCorrelationLagMax = lag;
            // The limit is the duration in microseconds over 20; one second at a 24 MHz clock,
            // 24,000,000 ticks, gives 50,000 µs.
            if (lag <= m_nDuration * 1e+06 / m_nClockFrequency / 20.0)
            {
                do
                {
                    for (step = 0; step < m_nCorrelationMTSteps; step++)
                    {
                        m_rCorrelationLagMax = Math.Pow(m_nCorrelationMTBase, cascades) * m_rCorrelationLagMin + m_rCorrelationLagMax;
                    }
                    cascades++;
                } while (m_rCorrelationLagMax <= m_nDuration * 1e+06 / m_nClockFrequency / 20.0);
            }
            // If the duration is shorter than 20 lags, cascades stays 0: there is no lag, and the
            // maximum stays the one-bin lag.
            m_nCorrelationLength = 0;
            // With a 10 µs lag and a 50,000 µs limit, cascades 0 to 8 add 10 steps of 10, 20, 40 …
            // 2560 µs, reaching 51,110 µs, so cascades is 9, the length 10 × 9 − 1 = 89 and the
            // maximum 51,110 − 2560 = 48,550 µs.
            if (cascades > 0)
            {
                m_nCorrelationLength = m_nCorrelationMTSteps * cascades - 1;
                m_rCorrelationLagMax = m_rCorrelationLagMax - Math.Pow(m_nCorrelationMTBase, cascades - 1) * m_rCorrelationLagMin;
            }
            return 1;
        }

        // Evaluates the detrending frequencies and picks the best correction.
        // 评估去趋势频率并选择最佳校正。
        public int CorrelationBestCorrection()
        {
            // Scans the trial detrending frequencies with a correlation at the evaluation rate,
            // scores each trial from the m_rTrendCorrEval fields, picks the lowest score plus the
            // offset, then runs the final correlation at the full rate and returns
            // CorrelationProcessTime's result.
            int current;
            uint steps = 1;
            uint i;
            // Detrend mode 0 evaluates only one frequency, m_rDetrendFrequency itself.
            if (m_nDetrendMode != 0)
            {
                steps = m_nEvalSteps;
            }
            // The frequency and score lists are created anew on every call, with one entry per
            // step.
            m_rTrendCorrFreq = new double[steps];
            m_rTrendCorrListA = new double[steps];
            m_rTrendCorrListB = new double[steps];
            for (i = 0; i < steps; i++)
            {
                // Entry i is m_rDetrendFrequency / factor^i, so with the defaults entry 4 is 2 / 4
                // = 0.5.
                m_rTrendCorrFreq[i] = m_rDetrendFrequency / Math.Pow(m_rEvalFactor, i);
                m_rTrendCorrListA[i] = 0.0;
                m_rTrendCorrListB[i] = 0.0;
            }
            m_nTrendCorrBestA = 0;
            m_nTrendCorrBestB = 0;
            // The scan runs at the evaluation rate when detrending is on, 2000 Hz by default, so
            // its first lag is 500 µs instead of 10 µs and the grid is shorter.
            m_nCurrCorrFrequency = m_nCorrelationFrequency;
            if (m_nDetrendMode != 0)
            {
                m_nCurrCorrFrequency = m_nEvalCorrFrequency;
            }
            CorrelationDetermineLength();

            // Correlate with each detrending frequency
            // 用每个去趋势频率进行相关
            m_nTrendCorrCurrent = 0;
            // m_nTrendCorrCurrent is a field used as the loop counter, so it holds the trial index
            // while CorrelationProcessTime runs.
            if (0 < steps)
            {
                do
                {
                    double frequency = m_rTrendCorrFreq[m_nTrendCorrCurrent];
                    m_rCurrDetFrequencyA = frequency;
                    m_rCurrDetFrequencyB = frequency;
                    // Each trial sets the same frequency for A and B, runs the correlation, and
                    // reads the resulting evaluation values from the m_rTrendCorrEval fields.
                    CorrelationProcessTime();
                    current = m_nTrendCorrCurrent;
                    // Models 0 to 2 score one value, 3 to 6 sums and 7 to 10 products of the
                    // three; 11 and any unlisted value score channel 1 alone.
                    switch (m_nEvalModel)
                    {
                        case 0:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval1;
                            break;
                        case 1:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval2;
                            break;
                        case 2:
                            m_rTrendCorrListA[current] = m_rTrendCorrEvalX;
                            break;
                        case 3:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval2 + m_rTrendCorrEval1;
                            break;
                        case 4:
                            m_rTrendCorrListA[current] = m_rTrendCorrEvalX + m_rTrendCorrEval1;
                            break;
                        case 5:
                            m_rTrendCorrListA[current] = m_rTrendCorrEvalX + m_rTrendCorrEval2;
                            break;
                        case 6:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval2 + m_rTrendCorrEval1 + m_rTrendCorrEvalX;
                            break;
                        case 7:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval2 * m_rTrendCorrEval1;
                            break;
                        case 8:
                            m_rTrendCorrListA[current] = m_rTrendCorrEvalX * m_rTrendCorrEval1;
                            break;
                        case 9:
                            m_rTrendCorrListA[current] = m_rTrendCorrEvalX * m_rTrendCorrEval2;
                            break;
                        case 10:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval2 * m_rTrendCorrEval1 * m_rTrendCorrEvalX;
                            break;
                        case 11:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval1;
                            break;
                        default:
                            m_rTrendCorrListA[current] = m_rTrendCorrEval1;
                            break;
                    }
                    // Model 11 evaluates both channels separately
                    // 模型11分别评估两个通道
                    if (m_nEvalModel == 11)
                    {
                        // Model 11 keeps a separate channel 2 score in list B, so A and B can
                        // choose different frequencies; for every other model B copies A and both
                        // choices agree.
                        m_rTrendCorrListB[current] = m_rTrendCorrEval2;
                    }
                    else
                    {
                        m_rTrendCorrListB[current] = m_rTrendCorrListA[current];
                    }
                    // Lower scores win, and ties keep the earlier index, which is the higher
                    // frequency.
                    if (m_rTrendCorrListA[current] < m_rTrendCorrListA[m_nTrendCorrBestA])
                    {
                        m_nTrendCorrBestA = current;
                    }
                    if (m_rTrendCorrListB[current] < m_rTrendCorrListB[m_nTrendCorrBestB])
                    {
                        m_nTrendCorrBestB = current;
                    }
                    m_nTrendCorrCurrent = current + 1;
                } while ((uint)m_nTrendCorrCurrent < steps);
            }

            // Find the minimum of the evaluation lists
            // 查找评估列表的最小值
            m_nTrendCorrBestA = 0;
            // The minimum search over the finished lists starts again from index 0.
            m_nTrendCorrBestB = 0;
            m_nTrendCorrCurrent = 0;
            if (0 < steps)
            {
                do
                {
                    current = m_nTrendCorrCurrent;
                    if (m_rTrendCorrListA[current] < m_rTrendCorrListA[m_nTrendCorrBestA])
                    {
                        m_nTrendCorrBestA = current;
                    }
                    if (m_rTrendCorrListB[current] < m_rTrendCorrListB[m_nTrendCorrBestB])
                    {
                        m_nTrendCorrBestB = current;
                    }
                    m_nTrendCorrCurrent = current + 1;
                } while ((uint)m_nTrendCorrCurrent < steps);
            }

            // Apply the evaluation offset, within the steps evaluated
            // 应用评估偏移量
            m_nTrendCorrBestA = (int)m_nEvalOffset + m_nTrendCorrBestA;
            // The offset moves the choice toward lower frequencies and is clamped to the last
            // step: best 3 with offset 2 gives index 5, about 0.354 with the defaults, while best
            // 7 with offset 2 is clamped to 8.
            if ((uint)m_nTrendCorrBestA >= steps)
            {
                m_nTrendCorrBestA = (int)steps - 1;
            }
            m_nTrendCorrBestB = (int)m_nEvalOffset + m_nTrendCorrBestB;
            if ((uint)m_nTrendCorrBestB >= steps)
            {
                m_nTrendCorrBestB = (int)steps - 1;
            }

            // The final run returns to the full correlation rate, so the lag grid is rebuilt
            // before CorrelationProcessTime uses the chosen A and B frequencies.
            m_nCurrCorrFrequency = m_nCorrelationFrequency;
            m_rCurrDetFrequencyA = m_rTrendCorrFreq[m_nTrendCorrBestA];
            m_rCurrDetFrequencyB = m_rTrendCorrFreq[m_nTrendCorrBestB];
            CorrelationDetermineLength();
            return CorrelationProcessTime();
        }
    }

}
