using System;
using System.Runtime.InteropServices;

/// <summary>Whether the program runs under Wine, whose ntdll exports wine_get_version.</summary>
public static class DetectWine
{
    public static readonly bool wineDetected = OperatingSystem.IsWindows() && NativeLibrary.TryLoad("ntdll.dll", out IntPtr ntdll) && NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _);
}
