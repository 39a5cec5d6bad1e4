/*
 * Pins down how PacLogFormatter folds an exception into its single JSON line. A string gets the
 * exception's message appended, a dictionary gets an Exception entry, and an exception passed as
 * the message is written as its own message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Autodesk.C4R.PAC.Tests
{
    public class PacLogFormatterTests
    {
        [Fact]
        public void ExceptionsAreWrittenIntoTheJsonLine()
        {
            var formatter = new PacLogFormatter();
            var timeout = new TimeoutException("Timeout");

            Assert.Equal("\"Sync failed. Timeout\"", formatter.FormatLogMessage("Sync failed", timeout).Single());
            var message = new Dictionary<string, object> { { "Model", "a.rvt" } };
            Assert.Equal("{\"Model\":\"a.rvt\",\"Exception\":\"Timeout\"}", formatter.FormatLogMessage(message, timeout).Single());
            Assert.Equal("\"Timeout\"", formatter.FormatLogMessage(timeout, null).Single());
        }
    }
}
