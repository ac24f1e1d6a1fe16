// Stand-in for the phone's launcher: it starts the app's launcher activity, the one whose
// Activity attribute says MainLauncher, as tapping the app's icon does. Run is the phone's main
// thread: what the app awaits there resumes there, as on Android's main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;

namespace Launcher
{
    public static class Phone
    {
        public static void Start(Assembly app)
        {
            var launcherActivity = app.GetTypes().Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Run(() => new Activity().StartActivity(launcherActivity));
        }

        /// <summary>
        /// Runs an action on the main thread, as a tap does, and returns once the work it started there
        /// (the app's async handlers, their awaits included) has finished.
        /// </summary>
        public static void Run(Action action)
        {
            var looper = new MainLooper();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(looper);
            try
            {
                looper.Loop(action);
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        class MainLooper : SynchronizationContext
        {
            readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
            int operations;
            bool done;

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (queue)
                {
                    if (!done)
                    {
                        queue.Enqueue((callback, state));
                        Monitor.Pulse(queue);
                        return;
                    }
                }
                base.Post(callback, state);
            }

            public override void OperationStarted()
            {
                lock (queue)
                    operations++;
            }

            public override void OperationCompleted()
            {
                lock (queue)
                {
                    operations--;
                    Monitor.Pulse(queue);
                }
            }

            public void Loop(Action action)
            {
                Post(_ => action(), null);
                try
                {
                    while (true)
                    {
                        (SendOrPostCallback callback, object state) next;
                        lock (queue)
                        {
                            while (queue.Count == 0 && operations > 0)
                                Monitor.Wait(queue);
                            if (queue.Count == 0)
                                return;
                            next = queue.Dequeue();
                        }
                        next.callback(next.state);
                    }
                }
                finally
                {
                    lock (queue)
                        done = true;
                }
            }
        }

        static void Main() => Start(typeof(PelviVan.Droid.SplashActivity).Assembly);
    }
}
