using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GUI.Win.Util
{
    public class ProgressEstimatorSegment
    {
        public int EstimatedMilliseconds { get; }

        public ProgressEstimatorSegment(int estimatedMilliseconds)
        {
            EstimatedMilliseconds = estimatedMilliseconds;
        }
    }

    /// <summary>
    /// Estimates the percent done from the segments' estimated durations: the finished segments
    /// plus the time spent in the current one, which counts up to 90% of its estimate. Between
    /// ticks the shown percent moves toward that estimate, so finishing a segment is animated
    /// rather than a jump.
    /// </summary>
    public class SSProgressEstimator
    {
        private const int TickMilliseconds = 50;
        private const double CurrentSegmentCap = 0.9;

        private readonly object _lock = new object();
        private readonly List<ProgressEstimatorSegment> _segments = new List<ProgressEstimatorSegment>();
        private Timer _timer;
        private int _doneCount;
        private DateTime _segmentStartedUtc;
        private bool _finishing;
        private double _percent;

        public event EventHandler PercentChanged;

        public double Percent => _percent;

        public void AddSegments(params ProgressEstimatorSegment[] segments)
        {
            AddSegments((IEnumerable<ProgressEstimatorSegment>)segments);
        }

        public void AddSegments(IEnumerable<ProgressEstimatorSegment> segments)
        {
            lock (_lock)
                _segments.AddRange(segments);
        }

        public void ClearSegments()
        {
            lock (_lock)
            {
                _segments.Clear();
                _doneCount = 0;
            }
        }

        public void Start()
        {
            SetPercent(0);
            lock (_lock)
            {
                _doneCount = 0;
                _finishing = false;
                _segmentStartedUtc = DateTime.UtcNow;
                _timer?.Dispose();
                _timer = new Timer(Tick, null, 0, TickMilliseconds);
            }
        }

        public void SegmentDoneWithAnimation(int count)
        {
            lock (_lock)
            {
                _doneCount = Math.Min(_segments.Count, _doneCount + count);
                _segmentStartedUtc = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Every segment counts as done; the percent moves on to 100 and the ticks then stop.
        /// </summary>
        public void FinishedWithAnimation()
        {
            lock (_lock)
            {
                _doneCount = _segments.Count;
                _finishing = true;
                if (_timer == null)
                    _timer = new Timer(Tick, null, 0, TickMilliseconds);
            }
        }

        /// <summary>
        /// Stops at once; a completed operation shows 100, a stopped one keeps its percent.
        /// </summary>
        public void Finished(bool completed)
        {
            lock (_lock)
            {
                _timer?.Dispose();
                _timer = null;
                _finishing = false;
            }

            if (completed)
                SetPercent(100);
        }

        /// <summary>
        /// The estimate at the given time, without animation.
        /// </summary>
        public double EstimatedPercent(DateTime nowUtc)
        {
            lock (_lock)
            {
                if (_finishing)
                    return 100;

                double total = _segments.Sum(s => s.EstimatedMilliseconds);
                if (total <= 0)
                    return 0;

                double done = _segments.Take(_doneCount).Sum(s => s.EstimatedMilliseconds);
                if (_doneCount < _segments.Count)
                {
                    var current = _segments[_doneCount].EstimatedMilliseconds;
                    done += Math.Min((nowUtc - _segmentStartedUtc).TotalMilliseconds, current * CurrentSegmentCap);
                }

                return 100 * done / total;
            }
        }

        private void Tick(object state)
        {
            lock (_lock)
            {
                // A tick already under way when the timer was stopped changes nothing.
                if (_timer == null)
                    return;
            }

            var target = EstimatedPercent(DateTime.UtcNow);
            var gap = target - _percent;
            SetPercent(Math.Abs(gap) <= 0.5 ? target : _percent + gap * 0.25);

            lock (_lock)
            {
                if (_finishing && _percent >= 100)
                {
                    _timer?.Dispose();
                    _timer = null;
                    _finishing = false;
                }
            }
        }

        private void SetPercent(double percent)
        {
            if (percent == _percent)
                return;

            _percent = percent;
            PercentChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
