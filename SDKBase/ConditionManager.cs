/*
 * Waits for a set of named required conditions and raises OnComplete once all of them have been
 * reported, or OnTimeOut if some are still open when a one-shot timer expires. The timer is
 * started by the first ConditionComplete call that leaves required names open, not by the
 * constructor, so SetTimeout only takes effect if called before that. OnComplete runs on the
 * thread that reports the last condition; OnTimeOut runs on a timer thread. Optional names only
 * affect IsComplete.
 */
using System;
using System.Timers;
using System.Collections.Generic;


namespace SDKBase
{
    public class ConditionManager
    {
        public event Action OnComplete;
        public event Action OnTimeOut;
        Timer timer;
        List<string> necessList = new List<string>();
        List<string> unnecessList = new List<string>();
        int m_timeout = 2;//second
        public ConditionManager(params string[] conditions)
        {
            foreach (string item in conditions)
            {
                necessList.Add(item);
            }
        }

        public void AddUnnecessCondition(params string[] conditions)
        {
            foreach (string item in conditions)
            {
                unnecessList.Add(item);
            }
        }

        public void SetTimeout(int second)
        {
            m_timeout = second;
        }

        public void ConditionComplete(string name)
        {
            unnecessList.Remove(name);
            // List.Remove drops one occurrence, so a name passed twice to the constructor needs
            // two completions.
            necessList.Remove(name);
            if (necessList == null || necessList.Count == 0)
            {
                OnComplete?.Invoke();
                // Cleared after firing, so later completions cannot raise it again.
                OnComplete = null;
                timer?.Dispose();
            }
            else
            {
                if (timer != null) return;
                timer = new Timer(m_timeout * 1000);
                timer.Elapsed += OnConditionTimeout;
                timer.AutoReset = false;
                timer.Start();
            }
        }

        private void OnConditionTimeout(object sender, ElapsedEventArgs e)
        {
            if (necessList == null || necessList.Count == 0) return;
            OnTimeOut?.Invoke();
            OnTimeOut = null;
            timer?.Dispose();
            timer = null;
        }

        public bool IsComplete(string name)
        {
            // Also true for names that were never registered.
            return !necessList.Contains(name) && !unnecessList.Contains(name);
        }
    }
}
