using System;
using System.Collections.Generic;

namespace PeglinBalatroScore.Core
{
    /// <summary>
    /// One registration per plug-in GUID, kept in the order they were made. A callback that throws
    /// is skipped, and warned about once for that registration.
    /// </summary>
    public class GuidRegistry<T> where T : class
    {
        private class Entry
        {
            public string Guid;
            public T Value;
            public bool Warned;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private readonly string _description;
        private readonly Action<string> _warn;

        public GuidRegistry(string description, Action<string> warn)
        {
            _description = description;
            _warn = warn;
        }

        /// <summary>A second Set for the same GUID replaces the first; a null value removes it.</summary>
        public void Set(string guid, T value)
        {
            if (string.IsNullOrEmpty(guid))
            {
                _warn($"A {_description} was registered without a plugin GUID and was ignored.");
                return;
            }
            int index = _entries.FindIndex(e => e.Guid == guid);
            if (value == null)
            {
                if (index >= 0) _entries.RemoveAt(index);
            }
            else if (index >= 0) _entries[index] = new Entry { Guid = guid, Value = value };
            else _entries.Add(new Entry { Guid = guid, Value = value });
        }

        public void RemoveAll(string guid) => _entries.RemoveAll(e => e.Guid == guid);

        /// <summary>True as soon as one registration says so.</summary>
        public bool Any(Func<T, bool> predicate)
        {
            // A copy, so a callback may register or remove without upsetting the loop.
            foreach (var entry in _entries.ToArray())
                if (Call(entry, predicate)) return true;
            return false;
        }

        public void Each(Action<T> action)
        {
            foreach (var entry in _entries.ToArray())
                Call(entry, value => { action(value); return false; });
        }

        private bool Call(Entry entry, Func<T, bool> callback)
        {
            try { return callback(entry.Value); }
            catch (Exception e)
            {
                if (!entry.Warned)
                {
                    entry.Warned = true;
                    _warn($"The {_description} registered by {entry.Guid} threw and was skipped: {e.Message}");
                }
                return false;
            }
        }
    }

    /// <summary>The score target providers; each dependent adds its own part to the target.</summary>
    public class TargetProviderRegistry
    {
        private readonly GuidRegistry<Func<long>> _providers;

        public TargetProviderRegistry(Action<string> warn)
        {
            _providers = new GuidRegistry<Func<long>>("score target provider", warn);
        }

        public void Set(string guid, Func<long> provider) => _providers.Set(guid, provider);

        public void RemoveAll(string guid) => _providers.RemoveAll(guid);

        /// <summary>The sum of what the providers return above 0; 0 when none gives one.</summary>
        public long Resolve()
        {
            long total = 0;
            _providers.Each(provider =>
            {
                long part = provider();
                if (part > 0) total = total > long.MaxValue - part ? long.MaxValue : total + part;
            });
            return total;
        }
    }
}
