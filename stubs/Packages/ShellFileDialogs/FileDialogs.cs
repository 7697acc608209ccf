// Stand-in for ShellFileDialogs (the Windows file dialogs): each dialog asks on the console.
using System;
using System.Linq;
using UnityEngine;

namespace ShellFileDialogs
{
    public partial class Filter
    {
        public string DisplayName;
        public string[] Extensions;

        public Filter(string displayName, params string[] extensions)
        {
            DisplayName = displayName;
            Extensions = extensions;
        }

        public override string ToString() { return DisplayName + " (" + string.Join(";", Extensions.Select(e => "*." + e)) + ")"; }
    }

    static class ConsoleDialog
    {
        /// <summary>Prints title, folder and filters; the next line is the path, an empty one cancels (null).</summary>
        public static string Ask(string kind, string title, string initialDirectory, string defaultFileName, Filter[] filters)
        {
            string prompt = kind + ": " + title + "\n  folder: " + initialDirectory
                + (string.IsNullOrEmpty(defaultFileName) ? "" : "\n  file: " + defaultFileName)
                + "\n  filters: " + string.Join(", ", (filters ?? new Filter[0]).Select(f => f.ToString()))
                + "\n  type a path, or an empty line to cancel";
            string answer = PlayerConsole.Ask(prompt)?.Trim();
            return string.IsNullOrEmpty(answer) ? null : answer;
        }
    }

    public static partial class FileOpenDialog
    {
        /// <summary>
        /// Both dialogs ignore parentHWnd and selectedFilterIndex here, while the real dialogs use
        /// them as the owner window and the filter selected at first.
        /// </summary>
        public static string ShowSingleSelectDialog(IntPtr parentHWnd, string title, string initialDirectory, string defaultFileName, Filter[] filters, int selectedFilterIndex)
        {
            return ConsoleDialog.Ask("open file", title, initialDirectory, defaultFileName, filters);
        }
    }

    public static partial class FileSaveDialog
    {
        public static string ShowDialog(IntPtr parentHWnd, string title, string initialDirectory, string defaultFileName, Filter[] filters, int selectedFilterIndex)
        {
            return ConsoleDialog.Ask("save file", title, initialDirectory, defaultFileName, filters);
        }
    }
}
