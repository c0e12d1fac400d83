/*
 * Picks the process mode from the command-line arguments. A screenshot run, an autostart probe or
 * a shell-menu host each start and return on their own without the single-instance check. Only a
 * plain launch takes the mutex, moves the old data folder, applies the light Mica theme and the
 * saved settings, and then runs the settings window.
 */
using System.Windows;
using Boxes.Core;
using Boxes.Core.Storage;
using Boxes.Settings;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;

namespace Boxes.App;

/// <summary>程序入口：按命令行参数进入截图、自启探针、外壳菜单模式，否则正常启动。</summary>
public sealed class App : Application
{
    [STAThread]
    public static int Main(string[] args)
    {
        switch (args)
        {
            case ["--screenshot", var png, var pageKey, ..]:
            {
                var app = new App();
                // ScreenshotMode 需要已在运行的消息循环，截完自己关掉程序。
                app.Startup += (_, _) => ScreenshotMode.Run(png, pageKey);
                return app.Run();
            }
            case ["--autostart-probe", ..]:
                AutostartProbe.Run(args);
                return 0;
            case ["--show-shell-menu", var path, ..]:
                return new App().Run(new ShellMenuHostWindow(path));
        }

        // A second plain launch returns 0 at once. The using declaration keeps the mutex held
        // until Main returns.
        using var mutex = new Mutex(true, Brand.MutexName, out var firstInstance);
        if (!firstInstance) return 0;

        AppDataStore.MigrateLegacyDataFolder();
        var main = new App();
        // 设置窗口的文字与背景画刷来自主题资源。
        ApplicationThemeManager.Apply(ApplicationTheme.Light, WindowBackdropType.Mica, true);
        SettingsWindow.Apply(new SettingsStore().Load());
        return main.Run(new SettingsWindow());
    }
}
