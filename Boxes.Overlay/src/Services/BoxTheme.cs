/*
 * Keeps global glass settings (blur on or off and overlay strength) and one shared, pre-blurred
 * copy of the desktop wallpaper for box windows. Apply stores the settings, drops or builds the
 * cached bitmap, then raises Changed so subscribers redraw. EnsureWallpaper finds an image through
 * ResolveWallpaperPath, decodes it at reduced size, renders it through a blur into a frozen bitmap
 * and keeps only that result. A failure flag stops further build attempts after the first miss or
 * error, and nothing shown here clears it.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using Boxes.Core.Storage;
using Microsoft.Win32;

namespace Boxes.Overlay.Services;

/// <summary>全局外观：毛玻璃（泡泡壁纸 App 同款）开关 + 亮度，变更通知所有盒子窗口后台重绘。</summary>
public static class BoxTheme
{
    private static bool _useBlur = true;
    private static double _overlay = 0.45; // 0.2~0.95，数值越大盒子越实、越不通透
    /// <summary>
    /// Set when no wallpaper path is found or building throws; both Apply and EnsureWallpaper then
    /// skip building, so callers see BlurredWallpaper stay null.
    /// </summary>
    private static bool _wallpaperFailed;

    public static bool UseBlur => _useBlur;
    public static double Overlay => _overlay;

    /// <summary>预模糊后的桌面壁纸。</summary>
    public static BitmapSource? BlurredWallpaper { get; private set; }

    /// <summary>最近一次解码源图的尺寸与内存估算（用于内存剖析日志）。</summary>
    public static string LastSourceInfo { get; private set; } = "未生成";

    /// <summary>当前常驻缓存的像素数（用于内存剖析日志）。</summary>
    public static long BlurredBytes => BlurredWallpaper == null ? 0 : (long)BlurredWallpaper.PixelWidth * BlurredWallpaper.PixelHeight * 4;

    /// <summary>
    /// Raised at the end of every Apply call, even when the values did not change.
    /// </summary>
    public static event Action? Changed;

    public static void Apply(bool useBlur, double overlay)
    {
        _useBlur = useBlur;
        // Out-of-range input is pinned, e.g. 1.2 becomes 0.95 and 0 becomes 0.2.
        _overlay = Math.Clamp(overlay, 0.2, 0.95);
        if (!_useBlur)
        {
            BlurredWallpaper = null; // 关闭即释放
        }
        // 毛玻璃开启时（含设置页「开启毛玻璃」刚被打开）保证缓存就绪
        if (_useBlur && BlurredWallpaper == null && !_wallpaperFailed)
        {
            // Turning blur on rebuilds the cache that turning it off released.
            EnsureWallpaper();
        }
        // Invoked after the cache update, so handlers already see the new BlurredWallpaper.
        Changed?.Invoke();
    }

    /// <summary>
    /// 生成并常驻「预模糊壁纸」：
    /// 1) 从壁纸文件按缩小宽度解码 → 模糊后只保留渲染结果，解码图随即释放；
    /// 2) 无法取得时不缓存，调用端回退深色纯色底。
    /// </summary>
    public static void EnsureWallpaper()
    {
        // Returns at once when a cached bitmap exists or an earlier attempt failed.
        if (BlurredWallpaper != null || _wallpaperFailed) return;
        try
        {
            string? wp = ResolveWallpaperPath();
            if (string.IsNullOrEmpty(wp))
            {
                _wallpaperFailed = true;
                AppDataStore.AppendLog("毛玻璃: 未找到可用壁纸文件，回退深色玻璃");
                return;
            }
            // Output is a sixth of the virtual screen, e.g. 1920x1080 gives 320x180, which
            // BlurredBytes reports as 320*180*4 = 230400 bytes.
            int w = Math.Max(1, (int)(SystemParameters.VirtualScreenWidth / 6));
            int h = Math.Max(1, (int)(SystemParameters.VirtualScreenHeight / 6));
            var src = new BitmapImage();
            src.BeginInit();
            src.CacheOption = BitmapCacheOption.OnLoad; // 解码完毕立即释放流
            src.DecodePixelWidth = w * 2;               // 约屏幕 1/3 宽，细节不丢
            src.UriSource = new Uri(wp);
            src.EndInit();
            src.Freeze();
            LastSourceInfo = $"{src.PixelWidth}x{src.PixelHeight}（解码约 {(long)src.PixelWidth * src.PixelHeight * 4 / 1024.0 / 1024.0:F1} MB）";

            // Stretch.Fill squeezes the source to w by h regardless of its aspect ratio.
            var image = new Image { Source = src, Width = w, Height = h, Stretch = Stretch.Fill };
            image.Effect = new BlurEffect { Radius = 22 };
            image.Measure(new Size(w, h));
            image.Arrange(new Rect(0, 0, w, h));
            // Renders the blurred element offscreen at 96 DPI, so pixel size equals w by h.
            var rtb = new RenderTargetBitmap(w, h, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(image);
            rtb.Freeze(); // image 仅用于渲染、不被保留，离开作用域即可被 GC 回收
            BlurredWallpaper = rtb;
            AppDataStore.AppendLog("毛玻璃: 已生成 " + w + "x" + h + "（源: " + wp + "）");
        }
        catch (Exception ex)
        {
            _wallpaperFailed = true;
            AppDataStore.AppendLog("毛玻璃生成失败: " + ex.GetType().Name + " " + ex.Message);
        }
    }

    /// <summary>解析壁纸文件路径（SPI_GETDESKWALLPAPER → 注册表 → TranscodedWallpaper → CachedFiles；均找不到时为 null）。</summary>
    private static string? ResolveWallpaperPath()
    {
        // 1) 桌面壁纸 API
        try
        {
            var sb = new StringBuilder(512);
            const int SPI_GETDESKWALLPAPER = 0x0073;
            // A zero return means the call failed, so the registry is tried next.
            if (SystemParametersInfoW(SPI_GETDESKWALLPAPER, sb.Capacity, sb, 0) != 0)
            {
                var p = sb.ToString();
                if (!string.IsNullOrWhiteSpace(p) && File.Exists(p)) return p;
            }
        }
        catch (DllNotFoundException) { }
        // 2) 桌面配置注册表（CurrentUser）
        try
        {
            using var key = Registry.CurrentUser.OpenSubKey(@"Control Panel\Desktop");
            // The registry value is used only if it names an existing file.
            if (key?.GetValue("WallPaper") is string fromRegistry && !string.IsNullOrWhiteSpace(fromRegistry) && File.Exists(fromRegistry)) return fromRegistry;
        }
        catch (SecurityException) { }
        catch (UnauthorizedAccessException) { }
        // 3) 系统转码壁纸及 CachedFiles 缓存
        string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            @"Microsoft\Windows\Themes");
        string transcoded = Path.Combine(dir, "TranscodedWallpaper");
        // Windows' transcoded copy is taken before any cached file.
        if (File.Exists(transcoded)) return transcoded;
        string cached = Path.Combine(dir, "CachedFiles");
        if (Directory.Exists(cached))
        {
            // Takes the first .jpg or .png the enumeration yields, in no guaranteed order.
            string? f = Directory.EnumerateFiles(cached).FirstOrDefault(x => x.EndsWith(".jpg", StringComparison.OrdinalIgnoreCase) || x.EndsWith(".png", StringComparison.OrdinalIgnoreCase));
            if (f != null) return f;
        }
        // Null makes EnsureWallpaper set the failure flag.
        return null;
    }

    [DllImport("user32.dll", EntryPoint = "SystemParametersInfoW", CharSet = CharSet.Unicode)]
    private static extern int SystemParametersInfoW(int uiAction, int uiParam, StringBuilder pvParam, int fWinIni);
}
