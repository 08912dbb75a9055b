/*
 * Lets a test change registry values and undo them. Each Set records the value it found before
 * writing, and Dispose replays those records newest first, so a value set twice ends at what it
 * held before the first Set.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace SigToolESIDeviceGV.Tests
{
    /// <summary>
    /// Sets registry values (Mono's real registry) for one test and puts back what was there
    /// when disposed.
    /// </summary>
    internal sealed class RegistryValues : IDisposable
    {
        internal const string Esi = @"SOFTWARE\Evrinex Systems, Inc.\GemView\SigTool";
        internal const string DeviceControl = @"SOFTWARE\Evrinex Systems, Inc.\GemView\SigTool\DeviceControl";

        private readonly List<Action> _restore = new List<Action>();

        internal RegistryValues Set(string path, string name, object value, RegistryKey root = null)
        {
            root = root ?? Registry.LocalMachine;
            using (var key = root.CreateSubKey(path))
            {
                object old = key.GetValue(name);
                // The undo reopens the key from the captured root and path because the key opened
                // here is disposed when Set returns; a value that was absent is deleted rather
                // than written back.
                _restore.Add(() =>
                {
                    using (var k = root.CreateSubKey(path))
                    {
                        if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old);
                    }
                });
                if (value == null) key.DeleteValue(name, false); else key.SetValue(name, value);
            }
            return this;
        }

        internal RegistryValues SetEsi(string name, object value) => Set(Esi, name, value);

        public void Dispose()
        {
            _restore.Reverse();
            _restore.ForEach(a => a());
        }
    }
}
