using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Loads a small map through the example's loader and plays keys on it.</summary>
public static class Play
{
    public static Level Map(string steps, string map, string nickname = null, bool nicknames = false)
    {
        var level = new Level(map, nickname, nicknames);
        Run(level, steps);
        return level;
    }

    public static void Run(Level level, string steps)
    {
        level.Run(steps, TextWriter.Null);
        Assert.Empty(Host.errors);
    }
}
