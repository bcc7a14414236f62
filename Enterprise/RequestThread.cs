namespace Enterprise
{
    using System;
    using System.Threading;
    using Enterprise.Diagnostics;

    /// <summary>Runs an action on a named background thread.</summary>
    public class RequestThread<T>
    {
        private readonly string _name;
        private readonly Action<T> _action;

        public RequestThread(string name, Action<T> action)
        {
            _name = name;
            _action = action;
        }

        public void Queue(T arg)
        {
            new Thread(() =>
            {
                try { _action(arg); }
                catch (Exception ex) { Logging.LogError(_name + " failed: " + ex.Message, ex); }
            }) { IsBackground = true, Name = _name }.Start();
        }
    }
}
