/*
 * RecordingLog keeps the text of every call in a thread-safe queue, because watcher and poller
 * threads log at the same time as the test. NewFolder gives each call a new, randomly named folder
 * under the temp path.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using Autodesk.Bcg.Diagnostics;

namespace Autodesk.C4R.PAC.Tests
{
    /// <summary>
    /// Keeps what is logged, for tests to read.
    /// </summary>
    public class RecordingLog : ILog
    {
        public ConcurrentQueue<string> Lines { get; } = new ConcurrentQueue<string>();
        public void Info(object message) => Lines.Enqueue(message.ToString());
        public void Error(object message) => Lines.Enqueue(message.ToString());
        /// <summary>
        /// An error with an exception is recorded as its message, a space, and the exception's
        /// message.
        /// </summary>
        public void Error(object message, Exception exception) => Lines.Enqueue($"{message} {exception.Message}");
    }

    public static class TestSupport
    {
        /// <summary>
        /// Each call creates a different folder, so tests that share the process don't share files.
        /// </summary>
        public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    }
}
