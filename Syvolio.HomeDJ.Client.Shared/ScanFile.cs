/*
 * Coordinates library scans run by a separate libscan process through flags and progress kept in
 * ScannerStore, where "1" marks a flag as set. Requests to start, suspend, restore and cancel go
 * to ScannerStore.Current, and IsRunning checks for a live process named libscan.
 */
using System;
using System.Diagnostics;
using Enterprise;
using Enterprise.Diagnostics;
using Privelix.LocalStorage;

namespace Syvolio.HomeDJ.Client.Shared
{
    public static class ScanFile
    {
        public static bool IsExists => ScannerStore.Setting("scan_requested") == "1";
        /// <summary>
        /// True while libscan runs and the metadata phase has not been marked complete.
        /// </summary>
        public static bool IsMetadataScanRunning => IsRunning && ScannerStore.Setting("metadata_scan_complete") != "1";

        public static void Delete(string who)
        {
            ScannerStore.SetSetting("scan_requested", "0");
        }

        public static void StartLibraryScan()
        {
            ScannerStore.Current.RequestScan();
        }

        public static void SuspendForRestart()
        {
            // Suspends only when a scan or a resume is pending, so a restart with nothing queued
            // leaves the store unchanged.
            if (IsExists || ScannerStore.Setting("scan_resume_requested") == "1")
                ScannerStore.Current.SuspendRequest();
        }

        public static bool RestoreInterruptedScan()
        {
            // Restores only when no libscan process is running.
            return !IsRunning && ScannerStore.Current.RestoreInterruptedRequest();
        }

        public static void WriteProgress(string action, int total, int current)
        {
            ScannerStore.Progress(action, total, current);
        }

        /// <summary>Returns 0-100, or -1 when nothing is running, -2 when total is unknown.</summary>
        public static int GetProgressPct(out string action, out int total, out int current)
        {
            // Progress is read only while a scan is requested; otherwise p is null and -1 is
            // returned with action "Running" and zero counts.
            var p = IsExists ? ScannerStore.Progress() : null;
            action = p?.Phase ?? "Running";
            total = p?.Total ?? 0;
            current = p?.Current ?? 0;
            if (p == null) return -1;
            if (total == -2) return -2;
            // Example: current 50 of total 200 gives 50*100/200 = 25, and the long multiply keeps
            // large counts from overflowing int. With total 0 the negated count is returned, e.g.
            // current 3 gives -3.
            return total == 0 ? -current : (int)(current * 100L / total);
        }

        public static int[] GetScanProgress()
        {
            // Returns {0, 0} when nothing is requested, since the out values are zero in that
            // case.
            GetProgressPct(out _, out int total, out int current);
            return new[] { total, current };
        }

        public static int GetProgressPct()
        {
            return GetProgressPct(out _, out _, out _);
        }

        public static void StopScan(string who)
        {
            ScannerStore.Current.CancelRequest();
        }

        public static bool IsRunning
        {
            get
            {
                // Each Process object returned is disposed in finally, since only the count is
                // needed.
                var procs = Process.GetProcessesByName("libscan");
                try
                {
                    return procs.Length > 0;
                }
                finally
                {
                    foreach (var p in procs) p.Dispose();
                }
            }
        }
    }
}
