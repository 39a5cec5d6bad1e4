/*
 * Maps each event name to one combined delegate. Publish logs the event under the channel's name
 * and then runs that delegate synchronously on the publisher's thread.
 */
using System;
using System.Collections.Concurrent;
using Autodesk.Bcg.Diagnostics;

namespace RevitAccelerator.UiInterop.Eventing
{
    /// <summary>
    /// A named in-process channel: whatever is published under an event name goes to the handlers
    /// subscribed to it.
    /// </summary>
    public class PacEventManager : IDisposable
    {
        private readonly ConcurrentDictionary<string, Action<string>> _handlers = new ConcurrentDictionary<string, Action<string>>();
        private readonly string _name;
        private readonly ILog _log;

        public PacEventManager(string name, ILog log)
        {
            _name = name;
            _log = log;
        }

        /// <summary>
        /// A second subscription to the same name adds its handler to the existing one instead of
        /// replacing it. Handlers then run in the order they subscribed.
        /// </summary>
        public void Subscribe(string eventName, Action<string> handler) =>
            _handlers.AddOrUpdate(eventName, handler, (_, handlers) => handlers + handler);

        /// <summary>
        /// Every publish is logged, even one with no subscribers. An exception thrown by a handler
        /// reaches the publisher, and the handlers after it don't run.
        /// </summary>
        public void Publish(string eventName, string payload)
        {
            _log.Info($"{_name}: {eventName} {payload}");
            if (_handlers.TryGetValue(eventName, out var handlers))
            {
                handlers(payload);
            }
        }

        /// <summary>
        /// After this, publishing only logs.
        /// </summary>
        public void Dispose() => _handlers.Clear();
    }
}
