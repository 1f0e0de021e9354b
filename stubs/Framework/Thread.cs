// Stand-in for the Xbox 360's Thread.SetProcessorAffinity: on a PC the system schedules threads, so the call does nothing.
// It stands in the global namespace so that every caller sees it, with or without using System.Threading.
public static class ThreadAffinity
{
    public static void SetProcessorAffinity(this System.Threading.Thread thread, params int[] hardwareThreads)
    {
    }
}
