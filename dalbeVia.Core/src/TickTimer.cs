using System;

namespace dalbeVia.Core
{
    /// <summary>
    /// A timer driven by the caller's ticks: once started, Elapsed is raised each time the summed
    /// tick time passes the interval.
    /// </summary>
    public class TickTimer
    {
        private float _Time;

        public float Interval { get; set; }
        public bool Enabled { get; private set; }

        public event EventHandler Elapsed;

        public TickTimer(float InInterval)
        {
            Interval = InInterval;
        }

        public void Start() => Enabled = true;

        /// <summary>
        /// Stops the timer and clears the time gathered so far.
        /// </summary>
        public void Reset()
        {
            Enabled = false;
            _Time = 0;
        }

        public void Tick(float InDeltaTime)
        {
            if (!Enabled)
                return;

            _Time += InDeltaTime;
            while (Enabled && _Time >= Interval)
            {
                _Time -= Interval;
                Elapsed?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
