/*
 * Adapts log calls to a JSON formatter and folds an optional exception into the logged content. An
 * Exception passed as the message is first reduced to its Message text. A separate exception is
 * then either added as an extra dictionary entry or appended to the text, depending on what the
 * message is.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Bcg.Diagnostics.Serilog;

namespace Autodesk.C4R.PAC
{

    public class PacLogFormatter : ILogFormatter
    {
        readonly JsonLogFormatter _jsonLogFormatter = new JsonLogFormatter();
        public IEnumerable<string> FormatLogMessage(object message, System.Exception exception)
        {
            if (exception != null)
            {
                return FormatWithException(message, exception);
            }
            return FormatWithoutException(message);
        }

        private IEnumerable<string> FormatWithoutException(object message)
        {
            var content = DescribeException(message);
            return _jsonLogFormatter.FormatLogMessage(content);
        }
        private IEnumerable<string> FormatWithException(object message, System.Exception exception)
        {
            var content = DescribeException(message);
            var exceptionMessage = exception.Message;
            // Dictionary messages are copied, and the copy gets the error as an "Exception" entry.
            if (content is IDictionary dict)
            {
                // Copying leaves the caller's dictionary unchanged; if the copy already has an
                // "Exception" key, the next line overwrites it.
                var entries = dict.Keys.Cast<object>().ToDictionary(key => key, key => dict[key]);
                entries["Exception"] = exceptionMessage;
                return _jsonLogFormatter.FormatLogMessage(entries);
            }
            else
            {
                // Example: message "Sync stopped" with exception message "Timeout" is logged as
                // "Sync stopped. Timeout".
                return _jsonLogFormatter.FormatLogMessage($"{content}. {exceptionMessage}");
            }
        }

        /// <summary>
        /// Only an Exception message is replaced by its Message string; any other object, including
        /// null, passes through unchanged.
        /// </summary>
        private object DescribeException(object message) => message is System.Exception ex ? ex.Message : message;
    }
}
