/*
 * Tests TaskRunner, which runs a registered action repeatedly from RunTask until StopTask or
 * Dispose ends the run. RunAndStop waits until the action has run three times, applies the given
 * way of stopping, then checks that the run's task completes and that the count no longer grows;
 * the other tests cover overlapping runs and a run with no action registered.
 */
using MILEVIA.AppCore;
using System;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MILEVIA.Tests
{
    public class TaskRunnerTests
    {
        /// <summary>
        /// Starts a run that counts, stops it once it has run three times, and checks it ran no more.
        /// </summary>
        private static async Task RunAndStop(Action<TaskRunner> stop)
        {
            int runs = 0;
            var runner = new TaskRunner();
            runner.RegisterAction(() => Interlocked.Increment(ref runs));
            var run = runner.RunTask(10);
            // Polls for up to 500 × 10 ms = 5 s for three runs before stopping.
            for (int i = 0; i < 500 && runs < 3; i++) await Task.Delay(10);
            Assert.True(runs >= 3);
            stop(runner);
            await run.WaitAsync(TimeSpan.FromSeconds(5));
            int stoppedAt = runs;
            // A count unchanged after another 100 ms shows no run goes on after the task has
            // completed.
            await Task.Delay(100);
            Assert.Equal(stoppedAt, runs);
        }

        [Fact]
        public Task RunsTheActionUntilStopped()
        {
            return RunAndStop(runner => runner.StopTask());
        }

        [Fact]
        public Task DisposeStopsARun()
        {
            return RunAndStop(runner => runner.Dispose());
        }

        [Fact]
        public Task DisposeStopsARunWhoseActionWasReplaced()
        {
            return RunAndStop(runner =>
            {
                // Replacing the action first checks that Dispose still stops a run started with
                // the earlier one.
                runner.RegisterAction(() => { });
                runner.Dispose();
            });
        }

        [Fact]
        public async Task AnEarlierRunEndingLeavesTheLaterOneStoppable()
        {
            var runner = new TaskRunner();
            runner.RegisterAction(() => { });
            var earlier = runner.RunTask(10);
            // The earlier run is told to stop and a later one started at once; ending the earlier
            // run must leave the later one stoppable by the next StopTask.
            runner.StopTask(50);
            var later = runner.RunTask(10);
            await earlier.WaitAsync(TimeSpan.FromSeconds(5));
            runner.StopTask();
            await later.WaitAsync(TimeSpan.FromSeconds(5));
        }

        [Fact]
        public async Task RunTaskWithNothingRegisteredThrows()
        {
            var runner = new TaskRunner();
            Assert.False(runner.IsActionRegistered());
            await Assert.ThrowsAsync<ArgumentNullException>(() => runner.RunTask());
        }
    }
}
