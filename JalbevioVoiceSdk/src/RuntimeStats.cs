/*
 * Formats the process's working set and managed heap in whole megabytes (read without forcing a
 * collection), the GC counts for generations 0, 1 and 2, and the thread count.
 */
using System;
using System.Diagnostics;

/// <summary>
/// マイクバッファ逼迫の警告に添えるプロセスの実行状態
/// </summary>
internal static class RuntimeStats
{
    public static string Snapshot()
    {
        using var process = Process.GetCurrentProcess();
        return $"WorkingSet={Environment.WorkingSet / (1024 * 1024)}MB, ManagedHeap={GC.GetTotalMemory(false) / (1024 * 1024)}MB, " +
               $"GC={GC.CollectionCount(0)}/{GC.CollectionCount(1)}/{GC.CollectionCount(2)}, Threads={process.Threads.Count}";
    }
}
