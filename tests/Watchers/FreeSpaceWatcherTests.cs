// The free-space guard of the system drive. This machine's drive is far above the 50 MiB limit,
// so a check here clears a disk-space error raised by an earlier low reading; a low reading itself
// needs a nearly full system drive.
using System;
using System.IO;
using System.Reflection;
using Garvifen.Common.BusinessObjects;
using Garvifen.Common.BusinessObjects.Enums;
using Interfaces.PaymentReceiver;
using Moq;
using Utilities;
using Watchers;
using Xunit;

namespace Tests.Watchers
{
    public class FreeSpaceWatcherTests : IDisposable
    {
        private readonly IPaymentsReceiver previous = DependencyManager.Resolve<IPaymentsReceiver>();
        private readonly Mock<IPaymentsReceiver> receiver = new Mock<IPaymentsReceiver>();
        private readonly FreeSpaceWatcher watcher = new FreeSpaceWatcher();

        public FreeSpaceWatcherTests()
        {
            DependencyManager.RegisterDependency(receiver.Object);
        }

        private void Check()
        {
            typeof(FreeSpaceWatcher).GetMethod("TimerTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(watcher, new object[] { null, null });
        }

        [Fact]
        public void ACheckAboveTheLimitClearsTheDiskSpaceErrorOnce()
        {
            watcher.Initialize();
            Assert.True(watcher.IsInitialized);
            Assert.Equal(InitializePriority.LOWEST, watcher.InitPriority);
            typeof(FreeSpaceWatcher).GetProperty("HasError").SetValue(watcher, true);

            Check();
            Assert.False(watcher.HasError);
            Assert.True(watcher.LastFreeSpace >= watcher.MinimumLimit);
            Assert.InRange(watcher.LastFreeSpace, 1, new DriveInfo(Path.GetPathRoot(Environment.SystemDirectory + Path.DirectorySeparatorChar)).TotalSize);
            Check();
            receiver.Verify(o => o.SetErrorType(PR_ERROR_TYPE.DiskSpace, false), Times.Once());
            receiver.Verify(o => o.SetErrorType(PR_ERROR_TYPE.DiskSpace, true), Times.Never());

            watcher.Uninitialize();
            Assert.False(watcher.IsInitialized);
        }

        public void Dispose()
        {
            watcher.Uninitialize();
            DependencyManager.RegisterDependency(previous);
        }
    }
}
