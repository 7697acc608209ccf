using System.Runtime.InteropServices;

/// <summary>
/// Wine's ntdll exports wine_get_version; a Windows ntdll does not, and elsewhere there is none.
/// </summary>
public static class DetectWine
{
    public static bool wineDetected = NativeLibrary.TryLoad("ntdll.dll", out var ntdll) && NativeLibrary.TryGetExport(ntdll, "wine_get_version", out _);
}
