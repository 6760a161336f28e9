// Stand-in for Silverlight's dispatcher and the phone's page navigation (System.Windows.Threading, .Navigation).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Microsoft.Phone.Controls;

namespace System.Windows.Threading
{
    // the one UI thread: queued work runs on whichever thread the device lets it run on
    public class Dispatcher
    {
        private readonly object _mutex = new object();
        private readonly Queue<Action> _queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();

        // told of each exception that the app's work leaves unhandled (set by the phone host)
        internal Action<Exception> Unhandled = exception => { throw exception; };

        public void BeginInvoke(Action a)
        {
            lock (_mutex)
            {
                _queue.Enqueue(a);
                Monitor.PulseAll(_mutex);
            }
        }

        public Dispatcher()
        {
            DiagnosticListener.AllListeners.Subscribe(new NetworkActivity());
        }

        // runs the queued work until none has come, nor any HTTP request is out, for the quiet time; timers tick until timersUntil
        internal void Run(TimeSpan quiet, DateTime timersUntil)
        {
            // Silverlight's dispatcher loop runs for the app's whole life, but this one returns
            // once three things hold: the queue is empty, timersUntil has passed, and quiet has
            // gone by since the last work item or the last pass that saw a request out. With quiet
            // at one second and the last response at t = 5 s, it returns no earlier than t = 6 s.
            var lastWork = DateTime.UtcNow;
            while (true)
            {
                Action next;
                lock (_mutex)
                {
                    var now = DateTime.UtcNow;
                    if (now < timersUntil)
                    {
                        foreach (var timer in Timers.FindAll(timer => timer.Due <= now))
                        {
                            timer.Due = now + timer.Interval;
                            _queue.Enqueue(timer.RaiseTick);
                        }
                    }
                    if (NetworkActivity.Requests > 0)
                    {
                        lastWork = now;
                    }
                    if (_queue.Count == 0)
                    {
                        if (now >= timersUntil && now - lastWork >= quiet)
                        {
                            return;
                        }
                        Monitor.Wait(_mutex, 20);
                        continue;
                    }
                    next = _queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception exception)
                {
                    if (Application.Current == null || !Application.Current.RaiseUnhandledException(exception))
                    {
                        Unhandled(exception);
                    }
                }
                lastWork = DateTime.UtcNow;
            }
        }
    }

    // counts the app's HTTP requests that have not been answered yet
    internal class NetworkActivity : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public static int Requests;

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this);
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.Request")
            {
                Interlocked.Increment(ref Requests);
            }
            else if (value.Key == "System.Net.Http.Response")
            {
                Interlocked.Decrement(ref Requests);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }

    public class DispatcherTimer
    {
        internal DateTime Due;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            var timers = Deployment.Current.Dispatcher.Timers;
            Due = DateTime.UtcNow + Interval;
            if (!timers.Contains(this))
            {
                timers.Add(this);
            }
        }

        public void Stop()
        {
            Deployment.Current.Dispatcher.Timers.Remove(this);
        }

        internal void RaiseTick()
        {
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri)
        {
            Uri = uri;
        }

        public Uri Uri { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationContext
    {
        public NavigationContext(IDictionary<string, string> queryString)
        {
            QueryString = queryString;
        }

        public IDictionary<string, string> QueryString { get; private set; }
    }

    // a frame's navigation: queued on the dispatcher as on the phone
    public class NavigationService
    {
        private readonly PhoneApplicationFrame _frame;

        internal NavigationService(PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public Uri CurrentSource
        {
            get { return _frame.CurrentSource; }
        }

        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => _frame.Load(source));
            return true;
        }

        public void GoBack()
        {
            // With an empty back stack the phone's GoBack throws InvalidOperationException at
            // once. Here Return's Stack.Pop throws later, inside Dispatcher.Run, and takes the
            // unhandled-exception path.
            Deployment.Current.Dispatcher.BeginInvoke(_frame.Return);
        }
    }
}
