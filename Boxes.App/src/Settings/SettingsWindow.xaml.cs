/*
 * Backs the settings window. The constructor fills the controls from the saved settings. Any
 * control change reads every control back, saves through the store and pushes the values to the
 * global look and UI options through Apply. Writes that ShowSettings makes to the controls are
 * fenced off by _loading, so they are never saved back as user edits. Autostart is kept outside
 * AppSettings and goes straight to AutostartService. Backup import reloads the store and refills
 * the controls, and export or import errors are shown in a message box instead of being thrown.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using Boxes.Core;
using Boxes.Core.Files;
using Boxes.Core.Storage;
using Boxes.Overlay.Services;
using Boxes.Settings.SystemIntegration;
using Microsoft.Win32;

namespace Boxes.Settings;

/// <summary>设置窗口：常规、外观、备份、关于四页。每次改动立即保存并生效。</summary>
public partial class SettingsWindow : Window
{
    private readonly SettingsStore _store = new();
    /// <summary>
    /// Changed in place by OnSettingChanged and replaced as a whole only after an import.
    /// </summary>
    private AppSettings _settings;
    // 填控件时（含 InitializeComponent 里 Slider 的初值）不当作用户改动。
    private bool _loading = true;

    public SettingsWindow()
    {
        InitializeComponent();
        Title = $"{Brand.DisplayName} 设置";
        _settings = _store.Load();
        ShowSettings();
    }

    /// <summary>把设置交给全局外观与界面选项；启动时与每次改动后都走这里。</summary>
    public static void Apply(AppSettings settings)
    {
        BoxTheme.Apply(settings.BoxUseWallpaperBlur, settings.BoxOverlayOpacity);
        UiOptions.Apply(settings.AnimationsEnabled, settings.LockBoxPositions, settings.ShowItemLabels,
            settings.ShowItemCount, settings.OpenFoldersInExplorer);
    }

    /// <summary>切到页键对应的页；没有这一页时返回 false。</summary>
    public bool NavigateForScreenshot(string pageKey)
    {
        var page = Pages.Items.OfType<TabItem>().FirstOrDefault(p => Equals(p.Tag, pageKey));
        if (page is null) return false;
        Pages.SelectedItem = page;
        return true;
    }

    private void ShowSettings()
    {
        // Set again here because ShowSettings is also called after an import, when _loading has
        // already been cleared.
        _loading = true;
        // Autostart state is read from the system rather than from AppSettings; a null result from
        // an unreadable StartupTask is assigned as it is.
        AutostartBox.IsChecked = AutostartService.IsEnabled();
        AutoOrganizeBox.IsChecked = _settings.AutoOrganize;
        TakeoverBox.IsChecked = _settings.TakeoverDesktopIcons;
        LockPositionsBox.IsChecked = _settings.LockBoxPositions;
        ShowBoxesBox.IsChecked = _settings.ShowDesktopBoxes;
        DoubleClickToggleBox.IsChecked = _settings.DoubleClickDesktopTogglesBoxes;
        BlurBox.IsChecked = _settings.BoxUseWallpaperBlur;
        OpacitySlider.Value = _settings.BoxOverlayOpacity;
        AnimationsBox.IsChecked = _settings.AnimationsEnabled;
        LabelsBox.IsChecked = _settings.ShowItemLabels;
        CountBox.IsChecked = _settings.ShowItemCount;
        ExplorerBox.IsChecked = _settings.OpenFoldersInExplorer;
        _loading = false;
    }

    /// <summary>读所有控件自己的当前值，不依赖 WPF 事件先后。</summary>
    private void OnSettingChanged(object sender, RoutedEventArgs e)
    {
        if (_loading) return;
        // A box counts as on only when IsChecked is exactly true, so null counts as off.
        _settings.AutoOrganize = AutoOrganizeBox.IsChecked == true;
        _settings.TakeoverDesktopIcons = TakeoverBox.IsChecked == true;
        _settings.LockBoxPositions = LockPositionsBox.IsChecked == true;
        _settings.ShowDesktopBoxes = ShowBoxesBox.IsChecked == true;
        _settings.DoubleClickDesktopTogglesBoxes = DoubleClickToggleBox.IsChecked == true;
        _settings.BoxUseWallpaperBlur = BlurBox.IsChecked == true;
        _settings.BoxOverlayOpacity = OpacitySlider.Value;
        _settings.AnimationsEnabled = AnimationsBox.IsChecked == true;
        _settings.ShowItemLabels = LabelsBox.IsChecked == true;
        _settings.ShowItemCount = CountBox.IsChecked == true;
        _settings.OpenFoldersInExplorer = ExplorerBox.IsChecked == true;
        // Saving comes before Apply, so the file already holds the new values by the time they
        // take effect.
        _store.Save(_settings);
        Apply(_settings);
    }

    private void OnAutostartClick(object sender, RoutedEventArgs e)
    {
        // Reading the state back after the write shows what actually took effect. For example, a
        // StartupTask the user turned off stays unchecked, and suppressed writes leave the old
        // value showing.
        AutostartService.SetEnabled(AutostartBox.IsChecked == true);
        AutostartBox.IsChecked = AutostartService.IsEnabled();
    }

    private void OnExportClick(object sender, RoutedEventArgs e)
    {
        var dialog = new SaveFileDialog { Filter = "配置备份 (*.zip)|*.zip", FileName = $"{Brand.LatinName}-backup.zip" };
        if (dialog.ShowDialog(this) != true) return;
        // Export returns the number of files written, which goes into the message; any exception's
        // text is reported instead.
        try { Report($"已导出 {ConfigBackup.Export(dialog.FileName)} 个配置文件。"); }
        catch (Exception ex) { Report(ex.Message); }
    }

    private void OnImportClick(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Filter = "配置备份 (*.zip)|*.zip" };
        if (dialog.ShowDialog(this) != true) return;
        try
        {
            var count = ConfigBackup.Import(dialog.FileName);
            // An import may have replaced the settings file, so it is reloaded, shown and applied
            // in that order.
            _settings = _store.Load();
            ShowSettings();
            Apply(_settings);
            Report($"已导入 {count} 个配置文件。");
        }
        catch (Exception ex) { Report(ex.Message); }
    }

    private void Report(string message) => MessageBox.Show(this, message, Brand.DisplayName);

    private void OnWebsiteClick(object sender, RoutedEventArgs e)
        => Process.Start(new ProcessStartInfo(Brand.WebsiteUrl) { UseShellExecute = true });
}
