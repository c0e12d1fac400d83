namespace Boxes.Core;

/// <summary>
/// 品牌常量集中定义，避免名称散落在各处。
/// 所有面向用户的字符串、磁盘标识都从这里取。
/// </summary>
public static class Brand
{
    /// <summary>面向用户显示的产品名。</summary>
    public const string DisplayName = "桌鱼";

    /// <summary>拉丁字母别称，用于文档/技术标识。</summary>
    public const string LatinName = "ZhuoYu";

    /// <summary>一句话定位，用于关于页与文档。</summary>
    public const string Tagline = "轻量 · 现代 · 免费的 Windows 桌面整理工具";

    /// <summary>网站域名（不带协议）。</summary>
    public const string Website = "www.desktop-shelf.example";

    /// <summary>网站完整地址（带协议），用于「访问官网」。</summary>
    public const string WebsiteUrl = "https://www.desktop-shelf.example";

    /// <summary>%LOCALAPPDATA% 下的数据目录名。</summary>
    public const string DataFolderName = "ZhuoYu";

    /// <summary>单实例互斥名。</summary>
    public const string MutexName = @"Local\ZhuoYu.SingleInstance";

    /// <summary>开机自启动写入的注册表值名。正式版显示为「桌鱼」。</summary>
    public const string AutostartValueName = "桌鱼";

    /// <summary>旧版数据目录名。启动时若发现旧数据，会迁移过来。</summary>
    public const string LegacyDataFolderName = "Boxes";

    /// <summary>旧版开机自启动注册表值名。</summary>
    public const string LegacyAutostartValueName = "Boxes";
}
