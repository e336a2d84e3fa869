/*
 * Builds FADocument instances for tests. Documents come either from a temporary raw file passed
 * through ImportRaw or from photon streams set directly. Photons sets photon-mode streams whose
 * sums equal their lengths, channel mode 1 or 3, and the given duration in ticks. Imported deletes
 * its file even when the import throws.
 */
using System;
using System.IO;
using FAlib;

namespace FAlib.Tests
{
    // Builds documents as a caller does: Initialize, OnNewDocument, then data.
    static class Documents
    {
        public static FADocument New()
        {
            FADocument document = new FADocument();
            document.Initialize();
            document.OnNewDocument();
            return document;
        }

        // Writes little-endian 32-bit words to a file in the temp folder.
        public static string RawFile(params uint[] words)
        {
            // A GUID in the name keeps concurrent tests from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), "falib-" + Guid.NewGuid().ToString("N") + ".raw");
            using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
            {
                foreach (uint word in words)
                {
                    // BinaryWriter writes a uint as four little-endian bytes, matching the import
                    // format.
                    writer.Write(word);
                }
            }
            return path;
        }

        public static FADocument Imported(uint format, params uint[] words)
        {
            FADocument document = New();
            document.m_nImportRawFormat = format;
            string path = RawFile(words);
            try
            {
                if (document.ImportRaw(path) != 1)
                {
                    throw new InvalidOperationException("import failed");
                }
            }
            finally
            {
                // The file is removed whether the import succeeded or failed.
                File.Delete(path);
            }
            return document;
        }

        // Photon mode data of two channels, given as clock tick intervals.
        public static FADocument Photons(uint[] channel1, uint[] channel2, ulong duration)
        {
            FADocument document = New();
            document.m_nStreamPM1 = channel1;
            document.m_nStreamLengthPM1 = (ulong)channel1.Length;
            document.m_nSumOfPhotons1 = (ulong)channel1.Length;
            document.m_nChannelMode = 1;
            if (channel2 != null)
            {
                document.m_nStreamPM2 = channel2;
                document.m_nStreamLengthPM2 = (ulong)channel2.Length;
                document.m_nSumOfPhotons2 = (ulong)channel2.Length;
                document.m_nChannelMode = 3;
            }
            document.m_nDuration = duration;
            return document;
        }
    }
}
