/*
 * Start builds a ProcessStartInfo with Info, starts the process and files it under a new handle in
 * the shared dictionary; Alive, Terminate and CloseHandle look that handle up under a lock. After
 * CloseHandle the handle finds nothing, so Terminate must come first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace OpenSee
{
    /// <summary>
    /// Starts and watches helper programs on System.Diagnostics.Process. A handle is a number that
    /// stands for a started process until CloseHandle.
    /// </summary>
    public static class OpenSeeProcessInterface
    {
        static readonly Dictionary<IntPtr, Process> processes = new Dictionary<IntPtr, Process>();
        /// <summary>
        /// Handles count up from 1, so IntPtr.Zero never names a process and callers can use it as
        /// "none".
        /// </summary>
        static long lastHandle;

        /// <summary>
        /// The command line holds the program first, as on Windows; a null path takes the program from
        /// it. Paths given with backslashes are turned into this system's separators.
        /// </summary>
        public static ProcessStartInfo Info(string path, string commandLine, string directory)
        {
            commandLine = (commandLine ?? "").TrimStart();
            // For "\"a b.exe\" -c 0" end is 9, just past the closing quote; for "t.exe -c 0" it is
            // 5, the first space. With no space or no closing quote end comes out 0 or -1 and the
            // whole line is the program.
            int end = commandLine.StartsWith("\"") ? commandLine.IndexOf('"', 1) + 1 : commandLine.IndexOf(' ');
            if (end <= 0) end = commandLine.Length;
            if (path == null) path = commandLine.Substring(0, end).Trim('"');
            var info = new ProcessStartInfo(path.Replace('\\', '/'), commandLine.Substring(end).Trim());
            // Shell execute must be off for Benchmark's RedirectStandardOutput.
            info.UseShellExecute = false;
            if (!string.IsNullOrEmpty(directory)) info.WorkingDirectory = directory.Replace('\\', '/');
            return info;
        }

        public static bool Start(string path, string commandLine, string directory, bool showWindow, string environment, string title, out IntPtr process, out IntPtr stdInput, out IntPtr stdOutput)
        {
            // On a failed start the handle stays IntPtr.Zero.
            process = stdInput = stdOutput = IntPtr.Zero;
            try
            {
                var p = Process.Start(Info(path, commandLine, directory));
                lock (processes)
                {
                    process = new IntPtr(++lastHandle);
                    processes[process] = p;
                }
                return true;
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError("Could not start " + (path ?? commandLine) + ": " + e.Message);
                return false;
            }
        }

        static Process Get(IntPtr handle)
        {
            lock (processes) return processes.TryGetValue(handle, out var p) ? p : null;
        }

        public static bool Alive(IntPtr handle)
        {
            var p = Get(handle);
            return p != null && !p.HasExited;
        }

        public static void Terminate(IntPtr handle)
        {
            var p = Get(handle);
            // Kill(true) ends the whole process tree, then waits at most two seconds for the exit.
            if (p != null && !p.HasExited) { p.Kill(true); p.WaitForExit(2000); }
        }

        public static void CloseHandle(IntPtr handle)
        {
            Process p;
            // An unknown or already closed handle returns here, so no process is disposed twice.
            lock (processes) { if (!processes.Remove(handle, out p)) return; }
            p.Dispose();
        }
    }
}
