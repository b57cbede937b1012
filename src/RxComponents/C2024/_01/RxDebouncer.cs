/*
 * Delays an async action per caller key and runs it only if no newer call for the same key arrives
 * during the delay. Each key maps to a DebouncerInfo in a shared static dictionary; a new call
 * cancels the previous call's token source, installs its own and waits. The call that still owns
 * the current source when it finishes removes the entry and disposes that source, so an idle key
 * leaves no entry. CleanupUnusedDebouncers removes entries untouched for more than ten minutes.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace JalveTec.RxComponents.C2024._01
{
    public static class RxDebouncer
    {
        // 디버그 모드 활성화 여부
        public static bool IsDebugMode { get; set; } = true;

        // 디버그 로그 메서드
        private static void DebugLog(string message)
        {
            if (IsDebugMode)
            {
                System.Diagnostics.Debug.WriteLine($"{nameof(RxDebouncer)}: {message}");
            }
        }

        private static ConcurrentDictionary<object, DebouncerInfo> _debouncers = new ConcurrentDictionary<object, DebouncerInfo>();

        private class DebouncerInfo
        {
            public CancellationTokenSource? Cts { get; set; }
            public DateTime LastUsed { get; set; }
        }

        /// <summary>
        /// Example with 300 ms: calls at t=0 and t=100 for one caller; the second cancels the
        /// first, whose delay throws TaskCanceledException that is swallowed, and the action passed
        /// at t=100 runs at about t=400. The returned task completes in both cases; an exception
        /// from the action itself is not caught here.
        /// </summary>
        public static async Task Debounce(Func<Task> action, int milliseconds, object caller)
        {
            DebugLog($"Debounce called for {caller}");

            // Calls share state only when their caller keys are equal by Equals and GetHashCode.
            var info = _debouncers.GetOrAdd(caller, _ => new DebouncerInfo());

            if (info.Cts != null)
            {
                DebugLog($"Cancelling previous task for {caller}");
                info.Cts.Cancel();
            }

            var cts = new CancellationTokenSource();
            info.Cts = cts;
            var token = info.Cts.Token;
            info.LastUsed = DateTime.UtcNow;

            try
            {
                DebugLog($"Waiting for {milliseconds}ms for {caller}");
                await Task.Delay(milliseconds, token);

                // Covers the gap where a newer call cancels the token just after the delay has
                // finished.
                if (!token.IsCancellationRequested)
                {
                    DebugLog($"Executing action for {caller}");
                    await action();
                }
            }
            catch (TaskCanceledException)
            {
                DebugLog($"Task cancelled for {caller}");
            }
            finally
            {
                // Only the call whose source is still current removes the entry; a superseded call
                // sees a newer source here and leaves the entry to its successor.
                if (info.Cts == cts)
                {
                    DebugLog($"Removing debouncer for {caller}");
                    _debouncers.TryRemove(caller, out _);
                    info.Cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Follows the same cancel, wait and conditional-run sequence as Debounce, with the
        /// previous source cancelled through a null-conditional call.
        /// </summary>
        public static async Task DebounceLatest(Func<Task> action, int milliseconds, object caller)
        {
            DebugLog($"DebounceLatest called for {caller}");

            var info = _debouncers.GetOrAdd(caller, _ => new DebouncerInfo());

            info.Cts?.Cancel();
            var cts = new CancellationTokenSource();
            info.Cts = cts;
            var token = info.Cts.Token;
            info.LastUsed = DateTime.UtcNow;

            try
            {
                DebugLog($"Waiting for {milliseconds}ms for {caller}");
                await Task.Delay(milliseconds, token);
                if (!token.IsCancellationRequested)
                {
                    DebugLog($"Executing latest action for {caller}");
                    await action();
                }
            }
            catch (TaskCanceledException)
            {
                DebugLog($"Task cancelled for {caller}");
            }
            finally
            {
                if (info.Cts == cts)
                {
                    DebugLog($"Removing debouncer for {caller}");
                    _debouncers.TryRemove(caller, out _);
                    info.Cts.Dispose();
                }
            }
        }

        public static void CleanupUnusedDebouncers()
        {
            var now = DateTime.UtcNow;
            foreach (var kvp in _debouncers)
            {
                // LastUsed is set on every call, so only keys with no call for over ten minutes
                // are removed.
                if ((now - kvp.Value.LastUsed).TotalMinutes > 10)
                {
                    if (_debouncers.TryRemove(kvp.Key, out var info))
                    {
                        DebugLog($"Cleaning up unused debouncer for {kvp.Key}");
                        info.Cts.Cancel();
                        info.Cts.Dispose();
                    }
                }
            }
        }
    }
}
