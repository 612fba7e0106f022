/*
 * Checks AldaVioUpdater.ContainsSysName against the text drawings of the Teigha stub, once for the
 * default build and once through the part001 alias. On Example it must report a match and rewrite
 * the file on disk. On a drawing whose only SYSNAME lies outside model space it must report none
 * and leave the file untouched.
 */
extern alias part001;
using System;
using System.IO;
using Teigha.TD;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class AldaVioUpdaterTests
{
    /// <summary>
    /// Model space holds two INSERTs whose tags differ in case, SYSNAME and SysName; paper space
    /// and the Door block each hold one SYSNAME fred.
    /// </summary>
    internal const string Example = "AC1032\nLAYOUT *Model_Space\nINSERT\nATTRIB SYSNAME fred\nATTRIB ROOM 12\nLINE\n"
        + "INSERT\nATTRIB SysName Bob\nLAYOUT *Paper_Space\nINSERT\nATTRIB SYSNAME fred\nBLOCK Door\nINSERT\nATTRIB SYSNAME fred\n";

    internal static string Write(string text)
    {
        string file = Path.GetTempFileName();
        File.WriteAllText(file, text);
        return file;
    }

    private static void AssertRewritesExample(Func<OdDbDatabase, bool> containsSysName)
    {
        string file = Write(Example);
        Assert.True(containsSysName(new ExHostAppServices().readFile(file)));
        // Only the model-space SYSNAME fred, the one followed by ROOM, turns into "not Fred", and
        // Bob turns into Fred, while the paper-space and block lines stay as read.
        Assert.Equal(Example.Replace("SYSNAME fred\nATTRIB ROOM", "SYSNAME not Fred\nATTRIB ROOM").Replace("Bob", "Fred"), File.ReadAllText(file));
    }

    [Fact]
    public void ContainsSysNameRewritesModelSpaceSysNamesAndSaves()
    {
        AssertRewritesExample(db => new MultiThreadedDumper.AldaVioUpdater().ContainsSysName(db, "fred"));
    }

    [Fact]
    public void Part001ContainsSysNameRewritesModelSpaceSysNamesAndSaves()
    {
        AssertRewritesExample(db => new part001::MultiThreadedDumper.AldaVioUpdater().ContainsSysName(db, "fred"));
    }

    [Fact]
    public void ContainsSysNameWithoutModelSpaceSysNameWritesNothing()
    {
        string file = Write("AC1027\nLAYOUT *Model_Space\nINSERT\nATTRIB ROOM fred\nLAYOUT *Paper_Space\nINSERT\nATTRIB SYSNAME fred\n");
        // An old fixed write time lets the test see any save, since a save would move it.
        DateTime written = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(file, written);
        Assert.False(new MultiThreadedDumper.AldaVioUpdater().ContainsSysName(new ExHostAppServices().readFile(file), "fred"));
        Assert.Equal(written, File.GetLastWriteTimeUtc(file));
    }
}
