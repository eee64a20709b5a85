/*
 * Halts a Timer by setting both its due time and its period to Timeout.Infinite.
 */
namespace ELTATIX.Extensions;

    public static class TimerExtensions
    {
        public static void Stop(this Timer timer) => timer.Change(Timeout.Infinite, Timeout.Infinite);
    }
