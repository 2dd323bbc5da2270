/*
 * Exercises three shared utilities: MaxItemBindingList trimming to its newest items on a batch add
 * and when MaxCapacity is lowered, TimedLock timing out and then releasing a monitor, and
 * FrontEnd.IsRunning detecting a named mutex held elsewhere. The lock and mutex tests park a
 * second thread on a pair of events. Each check therefore runs while that thread surely holds the
 * resource, and the test ends only after the thread lets go.
 */
using System;
using System.Linq;
using System.Threading;
using DRADANIX.Common.Collections;
using DRADANIX.Common.Utilities;
using Xunit;

namespace LogFileViewer.Tests
{
    public class CollectionTests
    {
        private static MaxItemBindingList<int> ListOf(int count, int maxCapacity)
        {
            // The batch adds run on the caller's thread, so no dispatcher is needed.
            var list = new MaxItemBindingList<int>(null);
            // Filling the list before setting MaxCapacity leaves any trimming to the setter, so
            // ListOf(6, 4) starts as 3,4,5,6.
            list.Add(Enumerable.Range(1, count).ToList());
            list.MaxCapacity = maxCapacity;
            return list;
        }

        /// <summary>
        /// With capacity 5, four items and three added, the seven shrink to the newest five by
        /// dropping 1 and 2. With eight added, even the batch's own oldest three go. A negative
        /// capacity, or dontRemoveExtras set to true, keeps everything.
        /// </summary>
        [Theory]
        [InlineData(5, 4, 3, false, "3,4,101,102,103")]
        [InlineData(5, 4, 8, false, "104,105,106,107,108")]
        [InlineData(5, 2, 3, false, "1,2,101,102,103")]
        [InlineData(-1, 4, 3, false, "1,2,3,4,101,102,103")]
        [InlineData(5, 4, 3, true, "1,2,3,4,101,102,103")]
        public void BatchAdd_KeepsTheNewestItemsWithinMaxCapacity(int maxCapacity, int count, int added, bool dontRemoveExtras, string expected)
        {
            var list = ListOf(count, maxCapacity);
            var batch = Enumerable.Range(101, added).ToList();
            object reported = null;
            list.ItemsAdded += (s, e) => reported = e.Items;

            list.Add(batch, dontRemoveExtras);

            Assert.Equal(expected, string.Join(",", list));
            // ItemsAdded reports the very list passed in, even when part of it was trimmed away.
            Assert.Same(batch, reported);
        }

        [Fact]
        public void MaxCapacity_LoweredDropsTheOldestItems()
        {
            var list = ListOf(6, 4);

            Assert.Equal(new[] { 3, 4, 5, 6 }, list);
            // Raising the limit afterwards brings nothing back.
            list.MaxCapacity = 10;
            Assert.Equal(4, list.Count);
        }

        [Fact]
        public void TimedLock_ThrowsWhileAnotherThreadHoldsTheLock()
        {
            var target = new object();
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var holder = new Thread(() => { lock (target) { held.Set(); release.Wait(); } });
                holder.Start();
                // Waiting on held makes sure the other thread owns the monitor before the 50 ms
                // attempt starts.
                held.Wait();

                Assert.Throws<LockTimeoutException>(() => TimedLock.Lock(target, TimeSpan.FromMilliseconds(50)));

                release.Set();
                holder.Join();
            }
            using (TimedLock.Lock(target, TimeSpan.FromMilliseconds(50)))
            {
                Assert.True(Monitor.IsEntered(target));
            }
            Assert.False(Monitor.IsEntered(target));
        }

        [Fact]
        public void FrontEnd_IsRunningWhileAnotherThreadHoldsTheHostMutex()
        {
            Assert.False(FrontEnd.IsRunning());
            using (var held = new ManualResetEventSlim())
            using (var release = new ManualResetEventSlim())
            {
                var host = new Thread(() =>
                                          {
                                              // A mutex belongs to the thread that acquired it, so
                                              // ReleaseMutex has to run on this same thread before
                                              // release lets it end.
                                              using (var mutex = new Mutex(true, "AutoMatchUtilHostOK"))
                                              {
                                                  held.Set();
                                                  release.Wait();
                                                  mutex.ReleaseMutex();
                                              }
                                          });
                host.Start();
                held.Wait();

                Assert.True(FrontEnd.IsRunning());

                release.Set();
                host.Join();
            }
            Assert.False(FrontEnd.IsRunning());
        }
    }
}
