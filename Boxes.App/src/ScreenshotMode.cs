/*
 * Shows the settings window in the light theme, off the taskbar, and navigates to the requested
 * page. After a delay it renders the window into a PNG over an opaque fill, then closes the window
 * and shuts the application down. Autostart writes are suppressed before the window is created.
 * Run returns right after starting the timer, so capture and shutdown happen later on the
 * dispatcher.
 */
using System.IO;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Boxes.Core.Storage;
using Boxes.Core.SystemIntegration;
using Boxes.Settings;
using Wpf.Ui.Appearance;

namespace Boxes.App;

/// <summary>
/// 截图模式：打开设置窗口并渲染到 PNG，随后退出（不进托盘、不触发一次性设置）。
/// </summary>
public static class ScreenshotMode
{
    public static void Run(string outputPath, string pageKey)
    {
        var fullPath = Path.GetFullPath(outputPath);
        // Creating the folder up front lets File.Create in Capture write into a path whose
        // directories do not exist yet.
        Directory.CreateDirectory(Path.GetDirectoryName(fullPath)!);
        AutostartManager.WritesSuppressed = true;

        ApplicationThemeManager.Apply(ApplicationTheme.Light, Wpf.Ui.Controls.WindowBackdropType.Mica, true);

        var window = new SettingsWindow
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            ShowInTaskbar = false,
            Background = new SolidColorBrush(Color.FromRgb(243, 243, 243))
        };

        window.Resources["TextFillColorSecondaryBrush"] = new SolidColorBrush(Color.FromRgb(90, 90, 90));
        window.Resources["TextFillColorTertiaryBrush"] = new SolidColorBrush(Color.FromRgb(107, 107, 107));
        window.Show();

        // Lets the new window finish loading and layout before navigation, and the second pump
        // lets the navigated page lay out.
        PumpIdle(window);
        if (!window.NavigateForScreenshot(pageKey))
        {
            AppDataStore.AppendLog($"截图模式: 页键 [{pageKey}] 导航失败，改拍首屏");
        }
        PumpIdle(window);

        // 等导航前的表面重建完成再截图
        var settle = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(900) };
        // The timer is stopped first so the tick runs once. A failed capture is only logged, and
        // the window still closes and the app still shuts down.
        settle.Tick += (_, _) =>
        {
            settle.Stop();
            try
            {
                Capture(window, fullPath);
                AppDataStore.AppendLog($"截图模式: 已保存 {fullPath}");
            }
            catch (Exception ex)
            {
                AppDataStore.AppendLog($"截图模式失败: {ex}");
            }

            window.Close();
            Application.Current.Shutdown();
        };
        settle.Start();
    }

    private static void PumpIdle(Window window)
    {
        // Each Invoke at ApplicationIdle blocks until the dispatcher has worked through
        // higher-priority queued work such as layout and rendering.
        for (var i = 0; i < 3; i++)
            window.Dispatcher.Invoke(() => { }, DispatcherPriority.ApplicationIdle);
    }

    private static void Capture(Window window, string outputPath)
    {
        var dpi = 1.0;
        if (PresentationSource.FromVisual(window) is HwndSource source)
        {
            // M11 is the horizontal device scale; at 150% scaling it is 1.5.
            dpi = source.CompositionTarget.TransformToDevice.M11;
        }

        // Example: an 800.4-unit width at scale 1.5 is 1200.6, which rounds up to 1201 pixels. Max
        // keeps a zero-size window from producing an invalid bitmap.
        var width = Math.Max(1, (int)Math.Ceiling(window.ActualWidth * dpi));
        var height = Math.Max(1, (int)Math.Ceiling(window.ActualHeight * dpi));

        // Setting the bitmap DPI to 96 times the scale makes one device-independent unit cover the
        // scaled number of pixels.
        var bitmap = new RenderTargetBitmap(width, height, 96 * dpi, 96 * dpi, PixelFormats.Pbgra32);
        bitmap.Render(window);

        // Composites onto an opaque fill so transparent backdrop areas are not written as
        // transparent pixels in the PNG. The drawing is in device-independent units, so the
        // pixel size is divided by the scale again.
        var background = new RenderTargetBitmap(width, height, 96 * dpi, 96 * dpi, PixelFormats.Pbgra32);
        var drawingVisual = new DrawingVisual();
        using (var context = drawingVisual.RenderOpen())
        {
            context.DrawRectangle(
                new SolidColorBrush(Color.FromRgb(243, 243, 243)),
                null,
                new Rect(0, 0, width / dpi, height / dpi));
            context.DrawImage(bitmap, new Rect(0, 0, width / dpi, height / dpi));
        }

        background.Render(drawingVisual);

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(background));
        using var stream = File.Create(outputPath);
        encoder.Save(stream);
    }
}
