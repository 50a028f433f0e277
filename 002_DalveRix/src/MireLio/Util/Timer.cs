using System;
using System.Windows;
using System.Windows.Threading;

namespace MireLio.Util
{
    class Timer
    {
        private long duration, counter;
        private DispatcherTimer dispatcherTimer;
        private bool counterRunning;

        /// <summary>
        /// Creates a timer using which will update in seconds and trigger
        /// an event handler every second
        /// </summary>
        /// <param name="eventHandler">A method to be called at every second within the timing interval</param>
        public Timer(Action<long> eventHandler)
        {
            dispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (s, a) =>
            {
                eventHandler(duration - counter);
                counter++;
            }, Application.Current.Dispatcher);
            dispatcherTimer.Stop();
        }

        /// <summary>
        /// Starts the timer counter
        /// </summary>
        /// <param name="duration">Timing interval in seconds</param>
        public void start(long duration)
        {
            this.duration = duration;
            dispatcherTimer.Start();
            counterRunning = true;
        }

        /// <summary>
        /// Pauses the timer and prevents  it from ticking
        /// </summary>
        public void pause()
        {
            dispatcherTimer.Stop();
            counterRunning = false;
        }

        /// <summary>
        /// Resumes the timer from where the last paused time left off.
        /// Time elapsed is retained while time elapsed is added to the 
        /// new timing interval
        /// </summary>
        public void resume()
        {
            dispatcherTimer.Start();
            counterRunning = true;
        }

        /// <summary>
        /// Stops the timer and resets the time elapsed to 0
        /// </summary>
        public void stop()
        {
            dispatcherTimer.Stop();
            counterRunning = false;
            counter = 0;
        }

        /// <summary>
        /// Checks whether the timer is running
        /// </summary>
        /// <returns>True if the timer is running and false is it isn't</returns>
        public bool isRunning()
        {
            return counterRunning;
        }
    }
}
