// Stand-in for MEC's Timing: float-yielding coroutines run in per-segment lanes by a controller object.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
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
        }

        // The coroutines of one segment.
        private sealed class Lane
        {
            public readonly List<Routine> Routines = new List<Routine>();
        }

        private static Timing _instance;
        // The clock of the segment whose coroutine is running.
        private static float _localTime;

        private readonly Lane _update = new Lane();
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

        /// <summary>The running segment's time.</summary>
        public static float LocalTime { get { return _localTime; } }

        /// <summary>Coroutines running in each segment.</summary>
        public int UpdateCoroutines { get { return Count(_update); } }

        public int SlowUpdateCoroutines { get { return Count(_slowUpdate); } }

        public int RealtimeUpdateCoroutines { get { return Count(_realtimeUpdate); } }

        /// <summary>Runs the coroutine up to its first yield at once, then in the segment's runs.</summary>
        public static void RunCoroutine(IEnumerator<float> coroutine, Segment segment, string tag)
        {
            Timing t = Instance;
            Lane lane = t.LaneOf(segment);
            var r = new Routine { Body = coroutine, Tag = tag };
            lane.Routines.Add(r);
            Step(r, Clock(segment));
        }

        /// <summary>Ends every coroutine with that tag; returns how many.</summary>
        public static int KillCoroutines(string tag)
        {
            if (_instance == null) return 0;
            int n = 0;
            foreach (Lane lane in _instance.Lanes())
            {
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
            return LocalTime + waitTime;
        }

        private void Awake()
        {
            if (_instance == null) _instance = this;
        }

        private void Update()
        {
            RunLane(_update, Time.time);

            float real = Time.realtimeSinceStartup;
            if (real >= _nextSlow)
            {
                RunLane(_slowUpdate, real);
                // Stepped by the rate so the average stays at seven a second.
                _nextSlow += SlowUpdateRate;
                if (_nextSlow <= real) _nextSlow = real + SlowUpdateRate;
            }

            RunLane(_realtimeUpdate, real);
        }

        private void OnDestroy()
        {
            KillCoroutines();
            _instance = null;
        }

        private Lane LaneOf(Segment segment)
        {
            switch (segment)
            {
                case Segment.Update: return _update;
                case Segment.SlowUpdate: return _slowUpdate;
                case Segment.RealtimeUpdate: return _realtimeUpdate;
                default: throw new ArgumentException("Segment " + segment + " is not run by this stand-in.", "segment");
            }
        }

        private IEnumerable<Lane> Lanes()
        {
            yield return _update;
            yield return _slowUpdate;
            yield return _realtimeUpdate;
        }

        // The segment's clock right now, for a coroutine's first step.
        private static float Clock(Segment segment)
        {
            if (segment == Segment.Update) return Time.time;
            return Time.realtimeSinceStartup;
        }

        // One run of a segment: each coroutine due by now steps once. Ones started meanwhile wait
        // for the next run.
        private static void RunLane(Lane lane, float now)
        {
            int n = lane.Routines.Count;
            for (int i = 0; i < n; i++)
            {
                Routine r = lane.Routines[i];
                if (r.Dead || r.ResumeAt > now) continue;
                Step(r, now);
            }
            lane.Routines.RemoveAll(x => x.Dead);
        }

        private static void Step(Routine r, float now)
        {
            float outerTime = _localTime;
            _localTime = now;
            bool alive;
            try
            {
                alive = r.Body.MoveNext();
            }
            finally
            {
                _localTime = outerTime;
            }

            if (!alive)
            {
                // Finished.
                Kill(r);
                return;
            }
            r.ResumeAt = r.Body.Current;
        }

        // Marks it dead (swept at its lane's next run) and releases the iterator.
        private static void Kill(Routine r)
        {
            r.Dead = true;
            r.Body.Dispose();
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
