/*
 * Watches a folder and its subfolders and hands the full path of each created, changed, deleted or
 * renamed entry to one callback. Start builds the watcher and Stop disposes it, so Stop needs a
 * prior Start. The callback runs on the watcher's own threads, not the caller's.
 */
using System;
using System.IO;

namespace Autodesk.C4R.PAC.Core
{
    public interface IActivityManager
    {
        void Start(string folder, Action<string> onActivity);
        void Stop();
    }

    /// <summary>
    /// Reports each file created, changed, deleted or renamed in a folder and its subfolders.
    /// </summary>
    public class ActivityManager : IActivityManager
    {
        private FileSystemWatcher _watcher;

        public void Start(string folder, Action<string> onActivity)
        {
            _watcher = new FileSystemWatcher(folder) { IncludeSubdirectories = true };
            FileSystemEventHandler handler = (sender, e) => onActivity(e.FullPath);
            _watcher.Created += handler;
            _watcher.Changed += handler;
            _watcher.Deleted += handler;
            // Renamed has its own delegate type, so the handler is passed as the method group
            // Invoke. It still fits because the rename arguments derive from the ordinary
            // file-event arguments, and FullPath is then the new path.
            _watcher.Renamed += handler.Invoke;
            // No events are raised until this is set, so all four handlers are attached before any
            // event can arrive.
            _watcher.EnableRaisingEvents = true;
        }

        public void Stop() => _watcher.Dispose();
    }
}
