/*
 * Measures elapsed time in seconds with the Windows performance counter. The constructor reads the
 * counter frequency once and stores its inverse. Reset records the starting count, and
 * GetTimeElapsedS scales the ticks counted since that start.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace telneno
{
    public class QueryPerfCounter
    {
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Seconds per tick. For a 10,000,000 Hz counter this is 1e-7, so 25,000,000 elapsed ticks
        /// read as 2.5 s.
        /// </summary>
        private readonly double m_dMultiplier;
        private long m_nRefCount;

        public QueryPerfCounter()
        {
            long nFrequency;
            if (!QueryPerformanceFrequency(out nFrequency))
                throw new Win32Exception();

            m_dMultiplier = 1.0 / nFrequency;
            Reset();
        }

        public void Reset()
        {
            if (!QueryPerformanceCounter(out m_nRefCount))
                throw new Win32Exception();
        }

        public double GetTimeElapsedS()
        {
            long nCounter;
            if (!QueryPerformanceCounter(out nCounter))
                throw new Win32Exception();
            return (nCounter - m_nRefCount) * m_dMultiplier;
        }
    }
}
