/*
 * Checks that an initialized FADocument reports its default settings once OnNewDocument succeeds,
 * and that WCharToChar turns wide strings into zero-terminated byte buffers, including the empty
 * and null cases.
 */
using System;
using FAlib;
using Xunit;

namespace FAlib.Tests
{
    public class NewDocumentTests
    {
        [Fact]
        public void NewDocumentHoldsItsDefaults()
        {
            FADocument document = new FADocument();
            document.Initialize();
            // OnNewDocument returns 1 here, and the defaults checked below include a 24 MHz clock,
            // which other tests rely on when they turn ticks into time.
            Assert.Equal(1, document.OnNewDocument());
            Assert.Equal(1u, document.m_nChannelMode);
            Assert.Equal(0u, document.m_nSamplingMode);
            Assert.Equal(24000000u, document.m_nClockFrequency);
            Assert.Equal(500u, document.m_nDisplayTraceResolution);
            Assert.Equal(9u, document.m_nEvalSteps);
            Assert.Equal(0, document.m_bImportedAvailable);
        }

        [Fact]
        public unsafe void WideStringsConvertWithTerminator()
        {
            FADocument document = Documents.New();
            fixed (char* text = "FCS 12")
            {
                Byte* bytes = document.WCharToChar(text);
                // Reading seven bytes checks the zero terminator written after the six characters,
                // not just the text.
                Assert.Equal("FCS 12\0", new string((sbyte*)bytes, 0, 7));
                Module1.yw(bytes);
            }
            fixed (char* empty = "")
            {
                Byte* bytes = document.WCharToChar(empty);
                // An empty string still yields a buffer, holding only the terminator.
                Assert.Equal(0, bytes[0]);
                Module1.yw(bytes);
            }
            // Null input gives back a null pointer rather than a buffer.
            Assert.True(document.WCharToChar(null) == null);
        }
    }
}
