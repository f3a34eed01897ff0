using System;

namespace BulletEngine
{
    /// <summary>
    /// Snapshot of the timing values used by the Game class.
    /// </summary>
    public class DualGameTime
    {
        public DualGameTime()
        {
            TotalRealTime = new TimeSpan(0);
            ElapsedRealTime = new TimeSpan(0);
            TotalGameTime = new TimeSpan(0);
            ElapsedGameTime = new TimeSpan(0);
            IsRunningSlowly = false;
        }

        public DualGameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            this.TotalRealTime = totalRealTime;
            this.ElapsedRealTime = elapsedRealTime;

            this.TotalGameTime = totalGameTime;
            this.ElapsedGameTime = elapsedGameTime;
        }


        public DualGameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            this.TotalRealTime = totalRealTime;
            this.ElapsedRealTime = elapsedRealTime;

            this.TotalGameTime = totalGameTime;
            this.ElapsedGameTime = elapsedGameTime;

            this.IsRunningSlowly = isRunningSlowly;
        }



        /// <summary>
        /// Represents the game time that has elapsed since the last Update call.
        /// </summary>
        public TimeSpan ElapsedGameTime { get; private set; }

        /// <summary>
        /// Represents the actual time that has elapsed since the last Update call.
        /// </summary>
        public TimeSpan ElapsedRealTime { get; private set; }

        /// <summary>
        /// Indicates whether the game is running slowly. Useful for knowing
        /// when you should skip non-essential processing.
        /// </summary>
        public bool IsRunningSlowly { get; private set; }

        /// <summary>
        /// Represents the total game time.
        /// </summary>
        public TimeSpan TotalGameTime { get; private set; }

        /// <summary>
        /// Represents the total actual time.
        /// </summary>
        public TimeSpan TotalRealTime { get; private set; }

    }
}
