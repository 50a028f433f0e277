/*
 * Counts down on the UI dispatcher, calling the handler once per second with the seconds left.
 * pause and resume keep the count; stop resets it.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace MireLio.Util
{
    internal class Timer
    {       
        private long duration;
        long counter;
        private DispatcherTimer dispatcherTimer;

        bool counterRunning;

        public Timer(Action<long> eventHandler)
        {         
            dispatcherTimer = new DispatcherTimer(new TimeSpan(0, 0, 1), DispatcherPriority.Normal, (s, e) =>
            {           
                // Reports before incrementing, so start(60) first reports 60 after one second,
                // then 59. The timer never stops by itself, so reports go below zero until stop is
                // called.
                eventHandler(duration - counter);
                counter++;               
            }, Application.Current.Dispatcher);
        }

        public void start(long duration) 
        {
            // The counter is not reset here; call stop first to count again from the full
            // duration.
            this.duration = duration;
            dispatcherTimer.Start();
            counterRunning = true;
        }

        public void pause() 
        {
            dispatcherTimer.Stop();
            counterRunning = false;
        }

        public void resume() 
        {
            dispatcherTimer.Start();
            counterRunning = true;
        }

        public void stop() 
        {
            dispatcherTimer.Stop();
            counterRunning = false;
            counter = 0;
        }
        public bool isRunning() 
        {
            return counterRunning;
        }
    }
}
