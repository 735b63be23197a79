/*
 * Keeps one handler per string key and invokes it by key through DynamicInvoke; registering a key
 * again replaces its handler, and Dispose empties the table.
 */
using System;
using System.Collections.Generic;

namespace VehicleControl
{
    public class EventTrigger : IDisposable
    {
        public delegate void EventReceivedHandler(object args);

        /// <summary>
        /// Typed as Delegate, so Call must use DynamicInvoke; every entry added through
        /// RegisterEventHandler is an EventReceivedHandler taking one object argument.
        /// </summary>
        private readonly Dictionary<string, Delegate> handlers = new Dictionary<string, Delegate>();
        public bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposed)
                return;

            if (disposing)
            {
                // Clean up managed resources here
                handlers.Clear();
            }

            disposed = true;
        }

        public bool Call(string key)
        {
            // An unknown key returns false without invoking anything, so callers can tell whether
            // a handler ran.
            if (!handlers.ContainsKey(key))
            {
                return false;
            }

            // The no-argument overload passes an empty string as the handler's args.
            handlers[key].DynamicInvoke("");
            return true;
        }

        public bool Call(string key, object args)
        {
            if (!handlers.ContainsKey(key))
            {
                return false;
            }

            handlers[key].DynamicInvoke(args);

            return true;
        }

        public Delegate this[string key] => handlers.ContainsKey(key) ? handlers[key] : null;

        public bool IsHandlerRegistered(string key) => handlers.ContainsKey(key);

        public void RegisterEventHandler(string key, EventReceivedHandler handler)
        {
            // Removing first lets Add succeed for an existing key, so the newest handler wins.
            if (handlers.ContainsKey(key))
                handlers.Remove(key);

            handlers.Add(key, handler);
        }

        public void UnregisterEventHandler(string key)
        {
            if (handlers.ContainsKey(key))
                handlers.Remove(key);
        }
    }
}
