/*
 * Loads and saves the box layout through AppDataStore, returning an empty layout when nothing is
 * loaded.
 */
using Boxes.Core.Models;

namespace Boxes.Core.Storage;

public sealed class LayoutStore
{
    public LayoutDocument Load() => AppDataStore.Load<LayoutDocument>(AppDataStore.LayoutPath) ?? new LayoutDocument();
    public void Save(LayoutDocument document) => AppDataStore.Save(AppDataStore.LayoutPath, document);
}
