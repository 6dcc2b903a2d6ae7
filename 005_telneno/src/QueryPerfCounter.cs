/*
 * Measures elapsed time in seconds with the Windows high-resolution performance counter. The
 * constructor reads the counter frequency once and takes a first reference reading, Reset moves
 * that reference to now, and GetTimeElapsedS returns the seconds since the last reference. Any
 * failing API call throws Win32Exception.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace telneno
{
    /// <summary>
    /// Cette classe est une wrapper du compteur hauterésolution de la machine
    /// en partant de référentiel fourni
    /// on peut obtenir le temps écoulé avec une résolution au 1/10 000 e de seconde
    /// </summary>
    public class QueryPerfCounter
    {
        // Win32 API Functions
        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        [DllImport("kernel32.dll")]
        static extern bool QueryPerformanceFrequency(out long lpFrequency);

        /// <summary>
        /// Seconds per tick: a frequency of 10,000,000 gives 1e-7, so a difference of 25,000,000
        /// ticks reads as 2.5 seconds.
        /// </summary>
        private readonly double m_dMultiplier;
        private long m_nRefCount;

        public QueryPerfCounter()
        {
            if (!QueryPerformanceFrequency(out var frequency))
            {
                throw new Win32Exception();
            }

            m_dMultiplier = 1.0d / (double)frequency;

            Reset();
        }

        public void Reset()
        {
            if (!QueryPerformanceCounter(out m_nRefCount))
            {
                throw new Win32Exception();
            }
        }

        public double GetTimeElapsedS()
        {
            if (!QueryPerformanceCounter(out var stopCount))
            {
                throw new Win32Exception();
            }

            return (stopCount - m_nRefCount) * m_dMultiplier;
        }
    }
}
