/*
 * Calls one registered callback over and over on a thread-pool task, pausing between calls, until
 * a cancellation source made for that run is cancelled. RegisterAction must come before RunTask,
 * which throws if no callback is set. StopTask cancels the current source, and the run's finally
 * block then clears isRunning and disposes that source. Dispose stops a running loop or disposes
 * an idle source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MILEVIA.AppCore
{
    public class TaskRunner
    {
        private CancellationTokenSource tokenSource;
        private Action funcTask;
        private bool isRunning;

        public TaskRunner()
        {
            funcTask = null;
        }

        public void RegisterAction(Action callback)
        {           
            UnRegisterAction();
            funcTask = callback;
        }

        public bool IsActionRegistered()
        {
            return this.funcTask != null;
        }

        private void UnRegisterAction()
        {
            funcTask = null;
        }

        // Essentailly, this never ends, other than when cancelled
        public async Task RunTask(int delayMilliseconds = 10)
        {
            if (this.funcTask == null)
            {
                throw new ArgumentNullException(nameof(funcTask), "No action task has been registered!");
            }

            bool errorDetected = false;
            // Each run gets a fresh source, and the local token lets the finally block tell
            // whether the field still belongs to this run.
            this.tokenSource = new CancellationTokenSource(); 
            var token = this.tokenSource.Token;

            this.isRunning = true;
            try
            {
                await Task.Run(async () =>
                {

                    while (true)
                    {
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();  // TO PROPOGATE CANCEL
                        }

                        // The field is read on every pass, so a callback registered mid-run is
                        // used from the next iteration on.
                        funcTask();

                        // The delay watches the token, so a stop during the pause ends the wait at
                        // once with a TaskCanceledException, which the first catch handles.
                        await Task.Delay(delayMilliseconds, token);
                    }

                }, token);

            }
            catch (OperationCanceledException oce)
            {
                // Cancellation is the normal way to stop, so it is logged and swallowed, and
                // RunTask completes.
                Console.WriteLine(oce.ToString());
                errorDetected = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                errorDetected = true;
                // Any other failure, such as one thrown by the callback, is rethrown after
                // cleanup.
                throw;
            }
            finally
            {
                // Both catch blocks set this flag, and the loop never exits without throwing, so
                // cleanup runs after every stop or failure; a run that a later RunTask replaced
                // leaves the later run's source alone.
                if (errorDetected && this.tokenSource?.Token == token)
                {
                    Console.WriteLine("DISPOSING!!!!!!!!!!!!!");
                    this.isRunning = false;
                    this.DisposeCancelationToken();
                }
            }
        }
            
        public void StopTask(int afterMilliseconds = 0)
        {
           // With the default of 0 the loop stops at its next check or delay; 500 would let it run
           // about half a second more.
           this.tokenSource.CancelAfter(afterMilliseconds);
        }

        private void DisposeCancelationToken()
        {
            if (this.tokenSource != null)
            {
                this.tokenSource.Dispose();
                this.tokenSource = null;
            }
        }

       #region IDisposable Support
       public void Dispose()
       {
          Dispose(true);
          GC.SuppressFinalize(this);
       }

       protected virtual void Dispose(bool disposing)
       {
          if (disposing && this.tokenSource != null)
          {
                // A running loop is only cancelled here, and its own finally block disposes the
                // source.
                if (this.isRunning)
                {
                    this.StopTask();
                }
                else
                {
                    this.DisposeCancelationToken();
                }
          }
       }
       #endregion
    }
}
