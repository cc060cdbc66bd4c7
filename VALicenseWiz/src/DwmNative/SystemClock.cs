/*
 * Supplies local-time DateTime.Now ticks, not UTC ticks, as the tick source.
 */
using System;

namespace DwmNative
{
    class SystemClock : ITickSource
    {
        public SystemClock()
            : base()
        { }

        public long GetTicks()
        {
            return DateTime.Now.Ticks;
        }
    }
}
