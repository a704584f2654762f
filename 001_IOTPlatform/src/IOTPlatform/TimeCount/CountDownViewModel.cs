/*
 * Counts down to an end time and exposes the remaining time as HH:mm:ss text. UpdateDate stops any
 * old timer and bumps a version number. It captures the caller's SynchronizationContext, then
 * shows a fixed title or zero, or starts a timer aligned to whole seconds. Each tick works out the
 * remaining time, stops the timer at zero, and posts the text back to that context. Ticks and
 * posted updates carry the version they were started with and are dropped once it is stale. This
 * covers callbacks that still run after their timer is disposed.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace IOTPlatform.TimeCount
{
    /// <summary>
    /// 倒计时：每秒刷新 CountDownTitle，显示距结束时间的剩余时长 HH:mm:ss
    /// </summary>
    public class CountDownViewModel : INotifyPropertyChanged
    {
        private const string ZeroTitle = "00:00:00";

        /// <summary>
        /// Guards m_timer, m_context, m_endTime and m_version; the title setter runs outside it.
        /// </summary>
        private readonly object m_lock = new object();
        private Timer m_timer;
        /// <summary>
        /// Captured on each UpdateDate; null when the caller's thread has no context, and then
        /// titles are set directly on the timer thread.
        /// </summary>
        private SynchronizationContext m_context;
        private DateTime m_endTime;
        /// <summary>
        /// Bumped by every UpdateDate and OnCountdownCompleted; each timer gets its value as state,
        /// and any callback holding an older value does nothing.
        /// </summary>
        private int m_version;
        private string m_countDownTitle = ZeroTitle;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// 倒计时显示文字
        /// </summary>
        public string CountDownTitle
        {
            get
            {
                return m_countDownTitle;
            }
            private set
            {
                // An unchanged value raises no change notice, so ticks that produce the same text
                // stay silent.
                if (m_countDownTitle == value)
                {
                    return;
                }
                m_countDownTitle = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CountDownTitle"));
            }
        }

        /// <summary>
        /// 更新倒计时
        /// </summary>
        /// <param name="endTime">倒计时结束时间</param>
        /// <param name="title">不为 null 时停止倒计时并直接显示该文字（如“程序暂停”）</param>
        public void UpdateDate(DateTime endTime, string title)
        {
            int version;
            lock (m_lock)
            {
                StopTimer();
                version = ++m_version;
                // The context of the calling thread, normally the UI thread, is where later ticks
                // post their titles.
                m_context = SynchronizationContext.Current;
                m_endTime = endTime;
            }

            // The timer is already stopped and the version bumped, so pending ticks cannot
            // overwrite this fixed text.
            if (title != null)
            {
                CountDownTitle = title;
                return;
            }

            TimeSpan remain = endTime - DateTime.Now;
            if (remain <= TimeSpan.Zero)
            {
                CountDownTitle = ZeroTitle;
                return;
            }

            CountDownTitle = FormatSpan(remain);
            // 在剩余时间跨过整秒时刷新
            int dueTime = (int)(remain.TotalMilliseconds % 1000) + 1;
            lock (m_lock)
            {
                // Another UpdateDate or OnCountdownCompleted may have run between the two locks;
                // if so, that newer call owns the timer and none is created here.
                if (version == m_version)
                {
                    m_timer = new Timer(OnTick, version, dueTime, 1000);
                }
            }
        }

        /// <summary>
        /// 结束倒计时（倒计时到零或页面离开时调用）
        /// </summary>
        public void OnCountdownCompleted()
        {
            lock (m_lock)
            {
                StopTimer();
                // The bump drops ticks and posted titles already on the way; the last shown title
                // stays as it is rather than resetting to zero.
                ++m_version;
            }
        }

        private void OnTick(object state)
        {
            int version = (int)state;
            SynchronizationContext context;
            DateTime endTime;
            lock (m_lock)
            {
                // A tick from a replaced or stopped countdown exits without touching the title.
                if (version != m_version)
                {
                    return;
                }
                context = m_context;
                endTime = m_endTime;
            }

            TimeSpan remain = endTime - DateTime.Now;
            bool completed = remain <= TimeSpan.Zero;
            string title = completed ? ZeroTitle : FormatSpan(remain);
            if (completed)
            {
                lock (m_lock)
                {
                    // The timer is stopped only if it is still the current one; a newer
                    // countdown's timer is left running.
                    if (version == m_version)
                    {
                        StopTimer();
                    }
                }
            }

            if (context != null)
            {
                // Post queues the update onto the captured context without waiting for it to run.
                context.Post(_ => SetTitle(version, title), null);
            }
            else
            {
                SetTitle(version, title);
            }
        }

        private void SetTitle(int version, string title)
        {
            lock (m_lock)
            {
                // Checked again because a newer UpdateDate may have run between the tick and this
                // posted call.
                if (version != m_version)
                {
                    return;
                }
            }
            // Set outside the lock so PropertyChanged handlers never run while the lock is held.
            CountDownTitle = title;
        }

        private void StopTimer()
        {
            if (m_timer != null)
            {
                // Dispose does not wait for a callback that is already running, which is why ticks
                // recheck the version.
                m_timer.Dispose();
                m_timer = null;
            }
        }

        private static string FormatSpan(TimeSpan span)
        {
            // 向上取整到秒，避免刚开始就少显示一秒
            long seconds = (long)Math.Ceiling(span.TotalSeconds);
            // D2 sets a minimum width, so hours above 99 print in full, such as 360000 s shown as
            // "100:00:00".
            return string.Format("{0:D2}:{1:D2}:{2:D2}", seconds / 3600, seconds / 60 % 60, seconds % 60);
        }
    }
}
