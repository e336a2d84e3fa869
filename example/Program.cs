/*
 * Imports one raw file named on the command line, with an optional format number, and prints its
 * photon totals, duration and average rates, then its correlation result. An FADocument is
 * created, initialized and reset before the import, and its fields are read directly after each
 * call. The exit code is 2 for missing arguments, 1 when the import fails and 0 otherwise. This
 * includes a measurement too short for a curve.
 */
using System;
using FAlib;

// Imports a raw data file and prints its photons, its count rates and its correlation curves.
// Usage: dotnet run --project example -- FILE [FORMAT]
if (args.Length < 1)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- FILE [FORMAT]");
    return 2;
}

FADocument document = new FADocument();
document.Initialize();
document.OnNewDocument();
// A missing second argument selects format 0, single-channel photon mode. A non-numeric one makes
// uint.Parse throw.
document.m_nImportRawFormat = args.Length > 1 ? uint.Parse(args[1]) : 0;
if (document.ImportRaw(args[0]) == 0)
{
    Console.Error.WriteLine($"import of {args[0]} (format {document.m_nImportRawFormat}) failed");
    return 1;
}

Console.WriteLine($"channel mode {document.m_nChannelMode}, sampling mode {document.m_nSamplingMode}");
Console.WriteLine($"photons: channel 1 {document.m_nSumOfPhotons1}, channel 2 {document.m_nSumOfPhotons2}");
// m_nDuration counts clock ticks, so dividing by the clock frequency gives seconds.
Console.WriteLine($"duration {(double)document.m_nDuration / document.m_nClockFrequency} s");
Console.WriteLine($"average count rate: channel 1 {document.m_rDisplayTraceRangeAve1} kHz, channel 2 {document.m_rDisplayTraceRangeAve2} kHz");

int computed = document.CorrelationBestCorrection();
document.DisplayCorrelationStatistics();
Console.WriteLine($"detrend frequencies {document.m_rCurrDetFrequencyA} Hz and {document.m_rCurrDetFrequencyB} Hz, {document.m_nCorrelationLength} lags");
if (computed == 0)
{
    Console.WriteLine("measurement too short for a correlation curve");
    return 0;
}
foreach ((string name, double[] curve) in new[] { ("G1", document.m_rCorrelationValue1),
        ("G2", document.m_rCorrelationValue2), ("GX", document.m_rCorrelationValueX) })
{
    // A curve that the correlation channel mode did not request stays null and is skipped.
    if (curve == null)
    {
        continue;
    }
    // The step is a fifth of the lag count, at least 1, so each curve prints about five points;
    // with 89 lags the step is 17, giving lags 0, 17, 34, 51, 68 and 85.
    for (int k = 0; k < document.m_nCorrelationLength; k += Math.Max(1, (int)document.m_nCorrelationLength / 5))
    {
        Console.WriteLine($"{name}  lag {document.m_rCorrelationLagTime[k],12:G6} us  G {curve[k],10:F5}");
    }
}
Console.WriteLine($"correlation range {document.m_rCorrelationRangeMin:F5} to {document.m_rCorrelationRangeMax:F5}");
return 0;
