/*
 * Detects package identity with GetCurrentPackageFullName. A call with zero length and no buffer
 * returns the no-package code for unpackaged processes. Probe repeats the call with a buffer sized
 * from the length the first call reported, so it can read the full name.
 */
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace Boxes.Core.SystemIntegration;

/// <summary>进程是否带 MSIX 包标识运行（商店/打包版），便携版没有。</summary>
[SupportedOSPlatform("windows")]
public static class PackageIdentity
{
    const int ERROR_SUCCESS = 0;
    const int ERROR_INSUFFICIENT_BUFFER = 122;
    const int APPMODEL_ERROR_NO_PACKAGE = 15700;

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder? packageFullName);

    /// <summary>有包标识时为 true。只有 APPMODEL_ERROR_NO_PACKAGE 表示没有。</summary>
    public static bool IsPackaged
    {
        get
        {
            int length = 0;
            // Every other return code, including insufficient buffer, counts as packaged.
            return GetCurrentPackageFullName(ref length, null) != APPMODEL_ERROR_NO_PACKAGE;
        }
    }

    /// <summary>给探针日志的一行：包全名，或者没有包名的原因。</summary>
    public static string Probe()
    {
        int length = 0;
        int rc = GetCurrentPackageFullName(ref length, null);
        if (rc == ERROR_INSUFFICIENT_BUFFER)
        {
            // length holds the size reported by the first call.
            var name = new StringBuilder(length);
            rc = GetCurrentPackageFullName(ref length, name);
            if (rc == ERROR_SUCCESS) return name.ToString();
        }
        return rc == APPMODEL_ERROR_NO_PACKAGE
            ? "无包标识 (APPMODEL_ERROR_NO_PACKAGE)"
            : $"GetCurrentPackageFullName 失败，错误码 {rc}";
    }
}
