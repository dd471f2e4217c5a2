/*
 * Counts work in progress across threads. Callers pair each WorkStarted with a WorkEnded, and
 * IsWorking reports whether the count is above zero.
 */
namespace VELTADEX.UTL
{
    using System.Threading;

    public static class WorkingThreadMonitor
    {
        #region Private Fields

        private static int _threads = 0;

        #endregion Private Fields

        #region Public Methods

        public static void WorkStarted()
        {
            // Interlocked keeps the count exact when several threads start or end work at once.
            Interlocked.Increment(ref _threads);
        }

        public static void WorkEnded()
        {
            Interlocked.Decrement(ref _threads);
        }

        /// <summary>
        /// Retorna se existe alguma thread de trabalho em execução
        /// </summary>
        /// <returns></returns>
        public static bool IsWorking()
        {
            return _threads > 0;
        }

        #endregion Public Methods
    }
}
