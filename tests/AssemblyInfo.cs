using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// The engine stand-in and the service locator are static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class TestData
{
    // Each test run saves its prefs, profile and cloud data in a folder of its own.
    [ModuleInitializer]
    internal static void UseOwnDataFolder()
    {
        Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
    }
}
