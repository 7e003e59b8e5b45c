// Stand-in for MEC's Timing: float-yielding coroutines run in per-segment lanes by a controller object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    /// <summary>Names one started coroutine; the default value is not valid.</summary>
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        private readonly int _id;

        internal CoroutineHandle(int id)
        {
            _id = id;
        }

        public bool IsValid { get { return _id != 0; } }

        public bool Equals(CoroutineHandle other) { return _id == other._id; }

        public override bool Equals(object obj) { return obj is CoroutineHandle && Equals((CoroutineHandle)obj); }

        public override int GetHashCode() { return _id; }

        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) { return a._id == b._id; }

        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) { return a._id != b._id; }
    }

    public class Timing : MonoBehaviour
    {
        /// <summary>Yielded to resume on the segment's next run.</summary>
        public const float WaitForOneFrame = float.NegativeInfinity;

        // Seven slow updates a second of real time.
        private const float SlowUpdateRate = 1f / 7f;

        private sealed class Routine
        {
            public IEnumerator<float> Body;
            public string Tag;
            public float ResumeAt = float.NegativeInfinity;
            public bool Dead;
            public bool Running;
        }

        // The coroutines of one segment and that segment's clock.
        private sealed class Lane
        {
            public readonly List<Routine> Routines = new List<Routine>();
            public float LastRun = float.NaN;
        }

        private static Timing _instance;
        private static int _lastId;
        // The clock of the segment whose coroutine is running, if any.
        private static bool _inSegment;
        private static float _localTime;
        private static float _deltaTime;

        private readonly Lane _update = new Lane();
        private readonly Lane _lateUpdate = new Lane();
        private readonly Lane _slowUpdate = new Lane();
        private readonly Lane _realtimeUpdate = new Lane();
        private float _nextSlow;

        /// <summary>The controller, made with its own object on first use.</summary>
        public static Timing Instance
        {
            get
            {
                if (_instance == null)
                {
                    var go = new GameObject("Timing Controller");
                    DontDestroyOnLoad(go);
                    _instance = go.AddComponent<Timing>();
                }
                return _instance;
            }
        }

        /// <summary>The running segment's time; the Update segment's outside a run.</summary>
        public static float LocalTime { get { return _inSegment ? _localTime : Time.time; } }

        public static float DeltaTime { get { return _inSegment ? _deltaTime : Time.deltaTime; } }

        /// <summary>Coroutines running in each segment.</summary>
        public int UpdateCoroutines { get { return Count(_update); } }

        public int LateUpdateCoroutines { get { return Count(_lateUpdate); } }

        public int SlowUpdateCoroutines { get { return Count(_slowUpdate); } }

        public int RealtimeUpdateCoroutines { get { return Count(_realtimeUpdate); } }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            return RunCoroutine(coroutine, Segment.Update, null);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment)
        {
            return RunCoroutine(coroutine, segment, null);
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, string tag)
        {
            return RunCoroutine(coroutine, Segment.Update, tag);
        }

        /// <summary>Runs the coroutine up to its first yield at once, then in the segment's runs.</summary>
        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag)
        {
            if (coroutine == null) return default(CoroutineHandle);
            Timing t = Instance;
            Lane lane = t.LaneOf(segment);
            var r = new Routine { Body = coroutine, Tag = tag };
            var handle = new CoroutineHandle(++_lastId);
            lane.Routines.Add(r);
            float now, dt;
            t.Clock(segment, lane, out now, out dt);
            Step(r, now, dt);
            return handle;
        }

        /// <summary>Ends every coroutine with that tag; returns how many.</summary>
        public static int KillCoroutines(string tag)
        {
            if (_instance == null) return 0;
            int n = 0;
            foreach (Lane lane in _instance.Lanes())
            {
                // By index: a disposed iterator's finally block may start another coroutine.
                for (int i = 0; i < lane.Routines.Count; i++)
                {
                    Routine r = lane.Routines[i];
                    if (!r.Dead && r.Tag == tag) { Kill(r); n++; }
                }
            }
            return n;
        }

        /// <summary>Ends every coroutine; returns how many.</summary>
        public static int KillCoroutines()
        {
            if (_instance == null) return 0;
            int n = 0;
            foreach (Lane lane in _instance.Lanes())
            {
                for (int i = 0; i < lane.Routines.Count; i++)
                {
                    Routine r = lane.Routines[i];
                    if (!r.Dead) { Kill(r); n++; }
                }
            }
            return n;
        }

        /// <summary>The segment time to yield to resume after waitTime seconds.</summary>
        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return LocalTime + waitTime;
        }

        private void Awake()
        {
            if (_instance == null) _instance = this;
        }

        private void Update()
        {
            if (_instance != this) return;
            RunLane(_update, Time.time, Time.deltaTime);

            float real = Time.realtimeSinceStartup;
            if (real >= _nextSlow)
            {
                float slowDt = float.IsNaN(_slowUpdate.LastRun) ? SlowUpdateRate : real - _slowUpdate.LastRun;
                RunLane(_slowUpdate, real, slowDt);
                // Stepped by the rate so the average stays at seven a second.
                _nextSlow += SlowUpdateRate;
                if (_nextSlow <= real) _nextSlow = real + SlowUpdateRate;
            }

            float realDt = float.IsNaN(_realtimeUpdate.LastRun) ? Time.unscaledDeltaTime : real - _realtimeUpdate.LastRun;
            RunLane(_realtimeUpdate, real, realDt);
        }

        private void LateUpdate()
        {
            if (_instance != this) return;
            RunLane(_lateUpdate, Time.time, Time.deltaTime);
        }

        private void OnDestroy()
        {
            if (!ReferenceEquals(_instance, this)) return;
            KillCoroutines();
            _instance = null;
        }

        private Lane LaneOf(Segment segment)
        {
            switch (segment)
            {
                case Segment.Update: return _update;
                case Segment.LateUpdate: return _lateUpdate;
                case Segment.SlowUpdate: return _slowUpdate;
                case Segment.RealtimeUpdate: return _realtimeUpdate;
                default: throw new ArgumentException("Segment " + segment + " is not run by this stand-in.", "segment");
            }
        }

        private IEnumerable<Lane> Lanes()
        {
            yield return _update;
            yield return _lateUpdate;
            yield return _slowUpdate;
            yield return _realtimeUpdate;
        }

        // The segment's clock right now, for a coroutine's first step.
        private void Clock(Segment segment, Lane lane, out float now, out float dt)
        {
            if (segment == Segment.Update || segment == Segment.LateUpdate)
            {
                now = Time.time;
                dt = Time.deltaTime;
                return;
            }
            now = Time.realtimeSinceStartup;
            dt = float.IsNaN(lane.LastRun) ? Time.unscaledDeltaTime : now - lane.LastRun;
        }

        // One run of a segment: each coroutine due by now steps once. Ones started meanwhile wait
        // for the next run.
        private static void RunLane(Lane lane, float now, float dt)
        {
            lane.LastRun = now;
            int n = lane.Routines.Count;
            for (int i = 0; i < n; i++)
            {
                Routine r = lane.Routines[i];
                if (r.Dead || r.ResumeAt > now) continue;
                Step(r, now, dt);
            }
            lane.Routines.RemoveAll(x => x.Dead);
        }

        private static void Step(Routine r, float now, float dt)
        {
            bool outerIn = _inSegment;
            float outerTime = _localTime, outerDt = _deltaTime;
            _inSegment = true;
            _localTime = now;
            _deltaTime = dt;
            r.Running = true;
            bool alive;
            try
            {
                alive = r.Body.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                alive = false;
            }
            finally
            {
                r.Running = false;
                _inSegment = outerIn;
                _localTime = outerTime;
                _deltaTime = outerDt;
            }

            if (!alive || r.Dead)
            {
                // Killed from inside its own step, finished, or failed.
                Kill(r);
                return;
            }
            float at = r.Body.Current;
            r.ResumeAt = float.IsNaN(at) ? float.NegativeInfinity : at;
        }

        // Marks it dead (swept at its lane's next run) and releases the iterator unless it is mid-step.
        private static void Kill(Routine r)
        {
            r.Dead = true;
            if (r.Running || r.Body == null) return;
            IEnumerator<float> body = r.Body;
            r.Body = null;
            try { body.Dispose(); }
            catch (Exception e) { Debug.LogException(e); }
        }

        private static int Count(Lane lane)
        {
            int n = 0;
            foreach (Routine r in lane.Routines)
                if (!r.Dead) n++;
            return n;
        }
    }
}
