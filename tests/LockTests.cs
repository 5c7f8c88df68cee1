using System.Collections.Generic;
using System.Threading;
using Xunit;

namespace PRIRORA.UtilsLib.Tests
{
    public class LockTests
    {
        [Fact]
        public void ReadAndWriteHoldTheLockForTheUsingBlock()
        {
            using var rwLock = new ReaderWriterLockSlim();

            // Read returns a disposable that releases the lock when the using block ends.
            using (rwLock.Read())
            {
                Assert.True(rwLock.IsReadLockHeld);
            }
            Assert.False(rwLock.IsReadLockHeld);

            using (rwLock.Write("diagnostics only"))
            {
                Assert.True(rwLock.IsWriteLockHeld);
            }
            Assert.False(rwLock.IsWriteLockHeld);
        }

        [Fact]
        public void NamedLockReportsWhoHoldsIt()
        {
            using var rwLock = new NamedReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);

            using (rwLock.Read("reader"))
            {
                Assert.True(rwLock.IsReadLockHeld);
                // Readers are listed in brackets, and an empty quoted name stands for no writer or
                // upgrader.
                Assert.Equal("Readers:[ \"reader\" ] Writer:\"\" Upgrader:\"\"", rwLock.GetUsers());
            }
            using (rwLock.Write("writer"))
            {
                Assert.Equal("Readers:[ ] Writer:\"writer\" Upgrader:\"\"", rwLock.GetUsers());
            }
            rwLock.NamedEnterUpgradeableReadLock("upgrader");
            Assert.Equal("Readers:[ ] Writer:\"\" Upgrader:\"upgrader\"", rwLock.GetUsers());
            rwLock.NamedExitUpgradeableReadLock();

            Assert.Equal("Readers:[ ] Writer:\"\" Upgrader:\"\"", rwLock.GetUsers());
            Assert.False(rwLock.IsUpgradeableReadLockHeld);
        }

        [Fact]
        public void NamedLockTokensReleaseOnlyOnce()
        {
            // Recursion lets the same name read twice. Disposing the inner token again does
            // nothing, so one read stays held.
            using var rwLock = new NamedReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
            var outer = rwLock.Read("same");
            var inner = rwLock.Read("same");

            inner.Dispose();
            inner.Dispose();

            Assert.Equal(1, rwLock.CurrentReadCount);
            // The name stays listed while the outer read is held.
            Assert.Equal("Readers:[ \"same\" ] Writer:\"\" Upgrader:\"\"", rwLock.GetUsers());
            outer.Dispose();
            Assert.False(rwLock.IsReadLockHeld);
        }

        [Fact]
        public void LockedReadersHoldTheReadLockWhileEnumerating()
        {
            using var rwLock = new ReaderWriterLockSlim();
            var items = new List<int> { 1, 2, 3 };
            var seen = new List<int>();

            // AsLockedReader takes no lock up front; the lock is held only while enumeration runs.
            var lockedReader = items.AsLockedReader(rwLock);
            Assert.False(rwLock.IsReadLockHeld);
            foreach (var item in lockedReader)
            {
                Assert.True(rwLock.IsReadLockHeld);
                seen.Add(item);
            }
            Assert.False(rwLock.IsReadLockHeld);
            Assert.Equal(items, seen);

            // GetLockedReader takes the read lock at once and holds it until the enumerator is
            // disposed.
            using (var enumerator = items.GetLockedReader(rwLock))
            {
                Assert.True(rwLock.IsReadLockHeld);
                Assert.True(enumerator.MoveNext());
                Assert.Equal(1, enumerator.Current);
            }
            Assert.False(rwLock.IsReadLockHeld);
        }
    }
}
