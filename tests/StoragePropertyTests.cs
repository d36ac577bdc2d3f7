/*
 * Checks IsolatedStorageProperty<string> through its Value property: a lazy default is created and
 * saved on first read, each instance caches what it read, a throwing default factory does not
 * block later properties, and ValueForDebugger throws for a missing key. Each test uses a fresh
 * GUID key so stored values from other tests are never seen.
 */
using System;
using System.Threading.Tasks;
using Prometheus.UIUtility.Storage;
using Xunit;

namespace Prometheus.UIUtility.Tests
{
    public class StoragePropertyTests
    {
        private static string NewKey()
        {
            return Guid.NewGuid().ToString();
        }

        [Fact]
        public void Value_StoresLazyDefaultAndIsReadByNewInstance()
        {
            var key = NewKey();
            var property = new IsolatedStorageProperty<string>(key, false, () => "default");

            Assert.False(property.Exists);
            Assert.Equal("default", property.Value);
            Assert.True(property.Exists);

            property.Value = "changed";

            // A second instance with a different default reads "changed", which shows the write
            // was saved and the default factory goes unused once the key exists.
            Assert.Equal("changed", new IsolatedStorageProperty<string>(key, false, () => "other").Value);
        }

        [Fact]
        public void Value_ReadsStorageOnlyOnce()
        {
            var key = NewKey();
            new IsolatedStorageProperty<string>(key, false, null).Value = "first";
            var reader = new IsolatedStorageProperty<string>(key, false, null);
            Assert.Equal("first", reader.Value);

            new IsolatedStorageProperty<string>(key, false, null).Value = "second";

            // The reader still returns "first" after another instance overwrites the key, so Value
            // reads storage once per instance and then serves the cached value.
            Assert.Equal("first", reader.Value);
        }

        [Fact]
        public async Task Value_ThrowingLazyLoad_ReleasesSingletonLock()
        {
            var failing = new IsolatedStorageProperty<string>(NewKey(), true,
                () => { throw new InvalidOperationException("lazy load failed"); });

            Assert.Throws<InvalidOperationException>(() => failing.Value);

            var other = Task.Run(() => new IsolatedStorageProperty<string>(NewKey(), true, () => "ok").Value);
            // Racing against a five-second delay turns a hang into a test failure instead of a
            // blocked test run.
            Assert.Same(other, await Task.WhenAny(other, Task.Delay(TimeSpan.FromSeconds(5))));
            Assert.Equal("ok", await other);
        }

        [Fact]
        public void ValueForDebugger_OfMissingKey_Throws()
        {
            var property = new IsolatedStorageProperty<string>(NewKey(), false, null);

            Assert.Throws<InvalidOperationException>(() => property.ValueForDebugger);
        }
    }
}
