using System;
using System.Threading;
using System.Security.Permissions;


namespace PrintScoutClient.ClockChangeDetection
{
    /// <summary>
    /// Polls the clock on a background thread and raises ClockChange when it jumps by more than a
    /// minute.
    /// </summary>
    class ClockChangeDetector
    {
        /// <summary>
        /// Notifies that the system date/time has changed.
        /// </summary>
        public event EventHandler<ClockChangeEventArgs> ClockChange;
        /// <summary>
        /// Called when the system date/time has changed.
        /// </summary>
        /// <param name="e">Information about the event.</param>
        protected virtual void OnClockChange(ClockChangeEventArgs e)
        {
            if (ClockChange != null)
            {
                // Raised on the monitoring thread, so UI handlers must marshal to the UI thread.
                ClockChange(this, e);
            }
        }

        private Thread thread;       // the monitoring thread
        private volatile bool running;  // should the thread be running?

        /// <summary>
        /// Start monitoring for date/time changes in a separate thread.
        /// </summary>
        public void Start()
        {
            // A second Start while running is ignored, so only one thread polls.
            if (running)
            {
                return;
            }

            // It's important that the thread be a background thread
            // so the thread will die when the main thread finishes
            running = true;
            thread = new Thread(Monitor);
            thread.Name = "ClockChangeDetector thread";
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Stop monitoring for date/time changes. It's not strictly necessary to
        /// call this method because the monitoring thread is a background thread,
        /// so it will automatically stop when the main thread shuts down; however,
        /// it's a good idea to call this method when you're done monitoring.
        /// </summary>
        public void Stop()
        {
            // The thread exits within one sleep period after this; Stop does not wait for it.
            running = false;
        }

        /// <summary>
        /// Monitors the date/time.
        /// </summary>
        private void Monitor()
        {
            // Local time is used, so a daylight-saving shift is also reported as a change.
            DateTime currentTime = DateTime.Now;
            while (running)
            {
                // The simple check of a 1-minute or greater difference is 
                // sufficient because we sleep for less than a second
                if (Math.Abs((DateTime.Now - currentTime).TotalSeconds) > 60)
                {
                    // A jump of 90 seconds forward between two polls 0.5 s apart gives Variation
                    // about +90 s; a backward jump gives a negative value.
                    OnClockChange(new ClockChangeEventArgs(currentTime, DateTime.Now));
                }
                // Reset on every pass, so each jump is reported once and slow drift never adds up.
                currentTime = DateTime.Now;
                Thread.Sleep(500);
            }
        }
    }

    /// <summary>
    /// This is the EventArgs class for the ClockChange event.
    /// It inherits from the base EventArgs class.
    /// When you have a custom event that needs extra information, the
    /// customary approach is to derive a new class from System.EventArgs
    /// and use it.
    /// </summary>
    class ClockChangeEventArgs : EventArgs
    {

        public DateTime Before { get; private set; }
        public DateTime After { get; private set; }
        /// <summary>
        /// Positive when the clock moved forward, negative when it moved back.
        /// </summary>
        public TimeSpan Variation
        {
            get { return After - Before; }
        }

        public ClockChangeEventArgs(DateTime before, DateTime after)
        {
            this.Before = before;
            this.After = after;
        }
    }
}
