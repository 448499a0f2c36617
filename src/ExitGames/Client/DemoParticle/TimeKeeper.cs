/*
 * Gates periodic work: ShouldExecute turns true once more than Interval milliseconds of
 * Environment.TickCount have passed since construction or the last Reset, or once forced through
 * its setter, but never while IsEnabled is false.
 */
using System;

namespace ExitGames.Client.DemoParticle
{
    public class TimeKeeper
    {
        public TimeKeeper(int interval)
        {
            this.IsEnabled = true;
            this.Interval = interval;
        }


        private bool shouldExecute;
        /// <summary>
        /// The comparison is strict: with Interval 100 and the last reset at tick 5000, this reads
        /// false at 5100 and true at 5101.
        /// </summary>
        public bool ShouldExecute { get { return this.IsEnabled && (this.shouldExecute || System.Environment.TickCount - this.lastExecutionTime > this.Interval); } set { this.shouldExecute = value; } } 

        private int lastExecutionTime = System.Environment.TickCount;

        public int Interval { get; set; }

        public bool IsEnabled { get; set; }


        public void Reset()
        {
            this.shouldExecute = false;
            this.lastExecutionTime = System.Environment.TickCount;
        }
    }
}
