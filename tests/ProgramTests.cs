/*
 * Reaches Program's private members by reflection. Main with no arguments must stop at the stub's
 * refused activation. DumpFile is invoked with Console.Out swapped for a StringWriter, so its
 * printed lines can be compared for a readable drawing and for a file that is no drawing. The
 * static openErrorCount is checked around the failing case.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using odaFirstTry;
using Teigha.Core;
using Teigha.TD;
using Xunit;

public class ProgramTests
{
    private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Static;

    private static string DumpFile(string file)
    {
        StringWriter output = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(output);
        try
        {
            ((Task<int>)typeof(Program).GetMethod("DumpFile", Private).Invoke(null, new object[] { file, new ExHostAppServices() })).Wait();
        }
        finally
        {
            // Restoring in finally keeps a failing invoke from leaving later tests writing to the
            // StringWriter.
            Console.SetOut(console);
        }
        return output.ToString();
    }

    [Fact]
    public void MainStopsAtTheRefusedActivation()
    {
        MethodInfo main = typeof(Program).GetMethod("Main", Private);
        // Invoke wraps whatever Main throws in TargetInvocationException, so the OdError is looked
        // for as the inner exception.
        TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => main.Invoke(null, new object[] { new string[0] }));
        Assert.Contains("not activated", Assert.IsType<OdError>(e.InnerException).description());
    }

    [Fact]
    public void DumpFileReportsADrawingWithItsSizeAsRead()
    {
        string file = AldaVioUpdaterTests.Write(AldaVioUpdaterTests.Example);
        // The size is taken before DumpFile runs, so the expected line carries the length of the
        // file as written here.
        long size = new FileInfo(file).Length;
        Assert.Equal(string.Format("Drawing: {0} contains the SysName fred = True. File size = {1}{2}", Path.GetFileName(file), size, Environment.NewLine), DumpFile(file));
    }

    [Fact]
    public void DumpFileCountsAFileThatIsNoDrawing()
    {
        string file = AldaVioUpdaterTests.Write("not a drawing\n");
        FieldInfo errorCount = typeof(Program).GetField("openErrorCount", Private);
        // openErrorCount is static and other runs in the process may have raised it, so the test
        // expects one more than this value rather than a fixed count.
        int before = (int)errorCount.GetValue(null);
        // RemoveEmptyEntries drops the empty piece after the final newline, leaving exactly the
        // two printed lines.
        string[] lines = DumpFile(file).Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(2, lines.Length);
        Assert.StartsWith("Error Opening Drawing:  ", lines[0]);
        Assert.Equal(string.Format("Error Opening DWG file {0} does not exist or is incorrect", file), lines[1]);
        Assert.Equal(before + 1, errorCount.GetValue(null));
    }
}
