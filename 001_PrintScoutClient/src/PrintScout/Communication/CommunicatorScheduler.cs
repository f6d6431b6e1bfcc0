using System;
using System.Threading;
using PrintScoutClient;

namespace PrintScout.Communication
{
    /// <summary>
    /// Runs SendAndReceive of every communicator on its own thread: once at Start, then each
    /// CommunicationInterval, or at once when ForceCommunication is called.
    /// </summary>
    public class CommunicatorScheduler
    {
        private Communicator[] communicators;
        private Thread thread;
        private volatile bool running;
        /// <summary>
        /// Set by ForceCommunication and StopAndWait to end the wait between two cycles early.
        /// </summary>
        private AutoResetEvent wakeUp = new AutoResetEvent(false);

        /// <summary>
        /// Read at the start of each wait, so a change made during a cycle (SendTime handlers do
        /// it) applies to the wait that follows.
        /// </summary>
        public TimeSpan CommunicationInterval { get; set; }

        public CommunicatorScheduler(Communicator[] communicators, TimeSpan communicationInterval)
        {
            this.communicators = communicators;
            this.CommunicationInterval = communicationInterval;
        }

        public void Start()
        {
            running = true;
            thread = new Thread(Run);
            thread.Name = "Communication Thread";
            thread.Start();
        }

        /// <summary>
        /// Ends the wait between cycles; a cycle already running is finished before the thread is
        /// joined.
        /// </summary>
        public void StopAndWait()
        {
            running = false;
            wakeUp.Set();
            if (thread != null)
            {
                thread.Join();
            }
        }

        /// <summary>
        /// Starts a cycle now, or right after the one running.
        /// </summary>
        public void ForceCommunication()
        {
            wakeUp.Set();
        }

        private void Run()
        {
            while (running)
            {
                foreach (Communicator communicator in communicators)
                {
                    if (!running) break;
                    try
                    {
                        communicator.SendAndReceive();
                    }
                    catch (Exception ex)
                    {
                        string ms = "Erro na comunicação: {0}";
                        ms = string.Format(ms, ex.Message);
                        Log.SaveLog(ms);
                    }
                }
                if (!running) break;
                wakeUp.WaitOne(CommunicationInterval);
            }
        }
    }
}
