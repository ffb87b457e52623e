/*
 * Repeating async timer: Start loops, waiting WaitTime milliseconds and then raising Elapsed,
 * until Stop clears IsRunning; the task from Start finishes only after that.
 */
using System;
using System.Threading.Tasks;

namespace ElraVo.Utils
{
    public class Timer
    {
        private int _waitTime;
        private bool _isRunning = false;
        public event EventHandler Elapsed;

        public Timer(EventHandler callback, int waitTime)
        {
            _waitTime = waitTime;
            Elapsed += callback;
        }

        public int WaitTime { get => _waitTime; set => _waitTime = value; }
        public bool IsRunning { get => _isRunning; set => _isRunning = value; }

        protected virtual void OnTimerElapsed()
        {
            Elapsed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Attaches no handler; subscribe to Elapsed before calling Start.
        /// </summary>
        public Timer(int waitTime)
        {
            WaitTime = waitTime;
        }

        public async Task Start()
        {
            IsRunning = true;
            while (IsRunning)
            {
                await Task.Delay(_waitTime);
                // Checked again after the delay so a Stop during the wait drops the pending tick;
                // handlers run inline, so each period is WaitTime plus handler time.
                if (IsRunning)
                    OnTimerElapsed();
            }
        }

        // Stop ongoing timer
        public void Stop()
        {
            IsRunning = false;
        }
    }
}
