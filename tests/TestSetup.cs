using Xunit;

// The engine stand-in keeps one scene per process, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Builds the race scene with the tests' own save file, deleted after each test.
public abstract class SceneTests : System.IDisposable
{
    protected const string SaveName = "scene_tests";

    protected static RaceScene Scene(RaceMode mode = RaceMode.SinglePlayer) => SceneBuilder.Build(mode, save_file_name: SaveName);

    public void Dispose()
    {
        UnityEngine.Host.Reset();
        string file = System.IO.Path.Combine(UnityEngine.Application.persistentDataPath, UnityEngine.Application.version, SaveName + ".cks");
        if (System.IO.File.Exists(file)) System.IO.File.Delete(file);
    }
}
