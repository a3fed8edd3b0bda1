using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh engine: empty scene, time 0, its own prefs and Resources folders.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly string ResourcesFolder;

    protected EngineTest()
    {
        EngineHost.Reset();
        EngineHost.EchoLog = false;
        EngineHost.PrefsFolder = EngineHost.NewTempFolder("prefs");
        ResourcesFolder = EngineHost.NewTempFolder("resources");
        EngineHost.ResourcesFolders.Clear();
        EngineHost.ResourcesFolders.Add(ResourcesFolder);
    }

    /// <summary>Writes a file under the test's Resources folder and gives its full path.</summary>
    protected string WriteResource(string path, string text)
    {
        string full = Path.Combine(ResourcesFolder, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllText(full, text);
        return full;
    }

    public virtual void Dispose()
    {
        Directory.Delete(EngineHost.PrefsFolder, true);
        Directory.Delete(ResourcesFolder, true);
    }
}
