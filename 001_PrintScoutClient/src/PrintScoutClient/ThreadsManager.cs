using System;
using System.Collections.Generic;
using System.Threading;

namespace PrintScoutClient
{
    /// <summary>
    /// Executa uma lista de ações em paralelo, em até "threads" threads, com tempo limite por ação
    /// e tempo limite total. Done é disparado quando todas as ações terminam ou o tempo total se
    /// esgota; não é disparado depois de Stop ou ForceStop.
    /// </summary>
    public class ThreadsManager
    {
        /// <summary>
        /// Uma ação executada por um ThreadsManager.
        /// </summary>
        public abstract class Action
        {
            public event EventHandler<ActionEventArgs> Started;
            public event EventHandler<ActionEventArgs> Finished;

            protected abstract void Do();

            /// <summary>
            /// Started, Do e Finished; a exceção de Do é devolvida depois de Finished. Uma ação
            /// abortada não dispara Finished.
            /// </summary>
            internal Exception Run()
            {
                if (Started != null) Started(this, new ActionEventArgs());
                Exception error = null;
                try
                {
                    Do();
                }
                catch (ThreadAbortException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    error = e;
                }
                if (Finished != null) Finished(this, new ActionEventArgs());
                return error;
            }
        }

        public class ActionEventArgs : EventArgs
        {
        }

        public class ActionExceptionEventArgs : EventArgs
        {
            public Exception Exception { get; private set; }

            public ActionExceptionEventArgs(Exception exception)
            {
                Exception = exception;
            }
        }

        public event EventHandler<ActionExceptionEventArgs> ActionException;
        public event EventHandler Done;

        private int threads;
        private Queue<Action> actions;
        private TimeSpan actionTimeout;
        private TimeSpan totalTimeout;
        private Thread controlThread;
        private List<Thread> workThreads = new List<Thread>();
        private List<Thread> actionThreads = new List<Thread>();
        private object syncRoot = new object();
        private volatile bool running;
        private volatile bool stopping;

        public ThreadsManager(int threads, List<Action> actions, TimeSpan actionTimeout, TimeSpan totalTimeout)
        {
            this.threads = threads;
            this.actions = new Queue<Action>(actions);
            this.actionTimeout = actionTimeout;
            this.totalTimeout = totalTimeout;
        }

        /// <summary>
        /// Verdadeiro de Start até o fim da última ação (ou até ForceStop).
        /// </summary>
        public bool Running
        {
            get { return running; }
        }

        public void Start()
        {
            running = true;
            stopping = false;
            int count = Math.Max(1, Math.Min(threads, actions.Count));
            for (int i = 0; i < count; i++)
            {
                Thread t = new Thread(Work);
                t.Name = "ThreadsManager " + i.ToString();
                t.IsBackground = true;
                workThreads.Add(t);
            }
            controlThread = new Thread(Control);
            controlThread.Name = "ThreadsManager";
            controlThread.IsBackground = true;
            controlThread.Start();
        }

        /// <summary>
        /// Não inicia mais ações; as que estão em execução terminam normalmente.
        /// </summary>
        public void Stop()
        {
            stopping = true;
        }

        /// <summary>
        /// Aborta as ações em execução e não inicia mais nenhuma.
        /// </summary>
        /// <param name="wait">Aguarda o fim das threads?</param>
        public void ForceStop(bool wait)
        {
            stopping = true;
            List<Thread> all = new List<Thread>();
            lock (syncRoot)
            {
                all.Add(controlThread);
                all.AddRange(workThreads);
                all.AddRange(actionThreads);
            }
            foreach (Thread t in all)
            {
                if (t != null && t != Thread.CurrentThread) t.Abort();
            }
            if (wait)
            {
                foreach (Thread t in all)
                {
                    if (t != null && t != Thread.CurrentThread && t.ThreadState != ThreadState.Unstarted) t.Join();
                }
            }
            running = false;
        }

        /// <summary>
        /// Inicia as threads de trabalho e aguarda seu fim até o tempo limite total.
        /// </summary>
        private void Control()
        {
            DateTime limit = DateTime.Now.Add(totalTimeout);
            foreach (Thread t in workThreads) t.Start();

            bool timeout = false;
            foreach (Thread t in workThreads)
            {
                TimeSpan left = limit - DateTime.Now;
                if (left < TimeSpan.Zero) left = TimeSpan.Zero;
                if (!t.Join(left))
                {
                    timeout = true;
                    break;
                }
            }

            if (timeout)
            {
                OnActionException(new TimeoutException(string.Format("Tempo limite total excedido: {0}", totalTimeout)));
                stopping = true;
                List<Thread> all = new List<Thread>();
                lock (syncRoot)
                {
                    all.AddRange(workThreads);
                    all.AddRange(actionThreads);
                }
                foreach (Thread t in all) t.Abort();
                foreach (Thread t in all) t.Join();
                running = false;
                OnDone();
                return;
            }

            bool stopped = stopping;
            running = false;
            if (!stopped) OnDone();
        }

        /// <summary>
        /// Executa ações da fila, cada uma numa thread própria limitada por actionTimeout.
        /// </summary>
        private void Work()
        {
            while (!stopping)
            {
                Action action;
                lock (syncRoot)
                {
                    if (actions.Count == 0) return;
                    action = actions.Dequeue();
                }

                Exception error = null;
                Thread t = new Thread(() =>
                {
                    try
                    {
                        error = action.Run();
                    }
                    catch (ThreadAbortException)
                    {
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                });
                t.Name = action.ToString();
                t.IsBackground = true;
                lock (syncRoot)
                {
                    actionThreads.Add(t);
                }
                t.Start();
                if (!t.Join(actionTimeout))
                {
                    t.Abort();
                    t.Join();
                    error = new TimeoutException(string.Format("Tempo limite excedido na ação {0}", action));
                }
                lock (syncRoot)
                {
                    actionThreads.Remove(t);
                }
                if (error != null) OnActionException(error);
            }
        }

        protected virtual void OnActionException(Exception e)
        {
            if (ActionException != null) ActionException(this, new ActionExceptionEventArgs(e));
        }

        protected virtual void OnDone()
        {
            if (Done != null) Done(this, EventArgs.Empty);
        }
    }
}
