/*
 * Holds one item shown in a box. Its name, path, folder flag and availability are fixed at
 * construction, while its icon and selection can change later and raise PropertyChanged so bound
 * views refresh. Unavailable items keep their path but show a marked name and a longer tooltip.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Boxes.Overlay.Models;

public sealed class BoxItemViewModel : INotifyPropertyChanged
{
    private bool _isSelected;
    private ImageSource? _icon;

    public BoxItemViewModel(string name, string fullPath, bool isFolder, bool isAvailable = true)
    {
        Name = name;
        FullPath = fullPath;
        IsFolder = isFolder;
        IsAvailable = isAvailable;
    }

    public string Name { get; }
    public string FullPath { get; }
    public bool IsFolder { get; }
    public bool IsAvailable { get; }
    /// <summary>
    /// DisplayName and Tooltip depend only on IsAvailable, which never changes, so they raise no
    /// change notification.
    /// </summary>
    public string DisplayName => IsAvailable ? Name : $"{Name}（暂不可用）";
    public string Tooltip => IsAvailable
        ? FullPath
        : $"{FullPath}\n文件暂不可用：可能已删除、移走或磁盘离线。引用已保留，可右键从盒子移除。";

    public ImageSource? Icon
    {
        get => _icon;
        set
        {
            // This compares by reference, so assigning the same image instance again is silent,
            // but an equal yet distinct instance raises the event.
            if (ReferenceEquals(_icon, value)) return;
            _icon = value;
            OnPropertyChanged();
        }
    }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (_isSelected == value) return;
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    private void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
