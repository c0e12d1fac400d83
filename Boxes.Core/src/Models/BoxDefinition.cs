namespace Boxes.Core.Models;

/// <summary>
/// Pure data model for one box.
/// </summary>
public sealed class BoxDefinition
{
    private bool? _isVirtual;

    public Guid Id { get; set; } = Guid.NewGuid();
    public string Title { get; set; } = "新盒子";
    public double X { get; set; }
    public double Y { get; set; }
    public double Width { get; set; } = 340;
    public double Height { get; set; } = 420;
    public int TabIndex { get; set; }
    public Guid GroupId { get; set; } = Guid.Empty; // Guid.Empty = standalone tab
    public bool IsActive { get; set; }
    public SortMode SortMode { get; set; }
    public bool SortAscending { get; set; } = true;
    public BoxViewMode ViewMode { get; set; }
    // Per-box appearance overrides.
    public double IconScale { get; set; } = 1.0;
    public double CornerRadius { get; set; } = 12;
    /// <summary>
    /// Any negative value falls back to the global setting.
    /// </summary>
    public double OverlayOpacity { get; set; } = -1;          // 0..1 or -1 unset
    public bool AutoHide { get; set; }
    public BoxEdge AutoHideEdge { get; set; }
    public string FolderPath { get; set; } = "";
    // Without an explicit mode, an empty FolderPath means a virtual box showing MemberPaths.
    public List<string> MemberPaths { get; set; } = [];
    public bool IsVirtual
    {
        // Until IsVirtual is set explicitly, it follows FolderPath and changes whenever that path
        // is cleared or set.
        get => _isVirtual ?? string.IsNullOrWhiteSpace(FolderPath);
        set => _isVirtual = value;
    }
}
