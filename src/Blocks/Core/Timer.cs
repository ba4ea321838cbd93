using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Blocks.Core
{
    /// <summary>
    /// 比延迟调用 而且可以指定周期
    /// </summary>
    public class Timer
    {
        public float when;
        public float period;
        /// <summary>
        /// Total number of calls. The value 0 gives a single call, and -1 repeats until Stop.
        /// </summary>
        public int times;
        /// <summary>
        /// Receives how many times it has been called before, starting at 0.
        /// </summary>
        public Action<int> action;

        internal int count;
        internal bool starting;

        public Timer(float delay, float period, int times, Action<int> action)
        {
            this.when = Time.time + delay;
            this.period = period;
            this.times = times;
            this.action = action;
        }

        public static Timer AfterFunc(float delay, Action<int> callback)
        {
            Timer t = new Timer(delay, 0, 0, callback);
            t.Start();
            return t;
        }

        /// <summary>
        /// Interval is whole seconds because the parameter is an int.
        /// </summary>
        public static Timer RepeatFunc(float delay, int interval, int times, Action<int> callback)
        {
            Timer t = new Timer(delay, interval, times, callback);
            t.Start();
            return t;
        }


        public void Start()
        {
            if (starting)
            {
                return;
            }
            starting = true;
            TimerCenter.I.AddTimer(this);
        }

        public void Stop()
        {
            if (!starting)
            {
                return;
            }
            starting = false;
            TimerCenter.I.DeleteTimer(this);
        }


    }

    /// <summary>
    /// Runs before other scripts each frame, so timers that are due fire first.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    class TimerCenter : MonoBehaviour
    {
        //Timer容器
        SortedList<float, List<Timer>> timers = new SortedList<float, List<Timer>>();
        List<Timer> repeats = new List<Timer>();

        static TimerCenter m_Instance;
        internal static TimerCenter I
        {
            get
            {
                if (m_Instance == null)
                {
                    GameObject go = new GameObject("Timer");
                    m_Instance = go.AddComponent<TimerCenter>();
                }
                return m_Instance;
            }
        }

        //update驱动timer
        void Update()
        {
            if (timers.Count == 0)
            {
                return;
            }

            float currentTime = Time.time;
            for (int i = 0; i < timers.Values.Count; i++)
            {
                var when = timers.Keys[i];
                var array = timers.Values[i];
                // Keys are sorted by fire time, so the first key that is not yet due ends the
                // scan.
                if ((currentTime - when) < 0) break;

                // A callback may stop timers of this list, so the next index is kept within it.
                for (int j = array.Count - 1; j >= 0; j = Mathf.Min(j, array.Count) - 1)
                {
                    var t = array[j];
                    t.action(t.count);
                    t.count++;
                    // Stop in its own callback has already taken it out of the list.
                    if (!t.starting) continue;
                    t.starting = false;
                    array.Remove(t);
                    // A repeat is rescheduled from the planned time rather than now, which avoids
                    // drift, but never before now, so a period of 0 or a long stall fires it in the
                    // next frame. It is added after this pass, which must not fire it again.
                    if (t.times - t.count > 0 || t.times == -1)
                    {
                        t.when = Mathf.Max(t.when + t.period, currentTime);
                        t.starting = true;
                        repeats.Add(t);
                    }
                }
                // An emptied list leaves; Stop in a callback may have removed it already.
                if (array.Count == 0)
                {
                    timers.Remove(when);
                    i--;
                }
            }
            foreach (var t in repeats)
            {
                if (t.starting)
                {
                    AddTimer(t);
                }
            }
            repeats.Clear();
        }

        /// <summary>
        /// 加入timer容器
        /// </summary>
        internal void AddTimer(Timer t)
        {
            // Times already past are dropped silently, so a negative delay never fires and
            // starting stays true.
            if (t.when < Time.time)
            {
                return;
            }
            List<Timer> listTimers = null;
            // Timers due at the exact same time share one list under that key.
            if (!timers.TryGetValue(t.when, out listTimers))
            {
                listTimers = new List<Timer>();
                timers.Add(t.when, listTimers);
            }
            listTimers.Add(t);
        }
        /// <summary>
        /// 移除timer 跟注销时调用
        /// </summary>
        internal void DeleteTimer(Timer t)
        {
            List<Timer> listTimers = null;
            if (timers.TryGetValue(t.when, out listTimers))
            {
                if (listTimers != null)
                {
                    listTimers.Remove(t);

                    if (listTimers.Count == 0)
                    {
                        timers.Remove(t.when);
                    }
                }
            }
        }
    }
}
