// The data folder follows LocalApplicationData, which on Linux is XDG_DATA_HOME, a process-wide
// setting: tests that share it must not run in parallel.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Boxes.Core.Tests;

/// <summary>Gives each test its own temp folder and points the app's data folder into it.</summary>
public abstract class TempDirTest : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("boxes-test-").FullName;

    protected TempDirTest()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Dir("localappdata"));
    }

    protected string Dir(string relative) => Directory.CreateDirectory(Path.Combine(Root, relative)).FullName;

    protected string Touch(string relative, string text = "x")
    {
        var path = Path.Combine(Root, relative);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, text);
        return path;
    }

    public void Dispose() => Directory.Delete(Root, recursive: true);
}
