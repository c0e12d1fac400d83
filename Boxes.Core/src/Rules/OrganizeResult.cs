namespace Boxes.Core.Rules;

/// <summary>一次整理的结果：归入盒子的条目数与移动失败的条目数。</summary>
public sealed record OrganizeResult(int Moved, int Failed);
