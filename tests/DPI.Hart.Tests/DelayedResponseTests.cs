using System.Threading;
using SOLRELIO.MUXDriver;
using Xunit;

namespace DPI.Hart.Tests
{
    /// <summary>
    /// Delayed responses on the multiplexer: the request is sent again once per cycle while the
    /// device prepares the answer, and not after the manager is disposed.
    /// </summary>
    public class DelayedResponseTests
    {
        [Fact]
        public void EachArmedCycleFiresOnceUntilDisposed()
        {
            int executions = 0;
            using (ManualResetEventSlim fired = new ManualResetEventSlim())
            {
                DelayedResponseManager manager = new DelayedResponseManager();
                // The handler runs on the manager's thread, hence Interlocked and the event.
                manager.DRRequestExecution += () => { Interlocked.Increment(ref executions); fired.Set(); };

                // No call arms this first cycle; it must fire within 3 s of construction.
                Assert.True(fired.Wait(3000));
                Assert.True(manager.IsDRActive);
                // The tick disarms the cycle: nothing more fires until it is armed again.
                Thread.Sleep(1500);
                Assert.Equal(1, executions);

                fired.Reset();
                // This arms the cycle again; it must fire exactly once more.
                manager.SetDRExecutionCycle();
                Assert.True(fired.Wait(3000));
                // After Dispose, the 1.5 s wait must see no third execution.
                manager.Dispose();
                Thread.Sleep(1500);
                Assert.Equal(2, executions);
            }
        }
    }
}
