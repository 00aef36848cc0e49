/*
 * Tests MTrace and TraceControl. Only one trace file is open at a time. A traced function writes
 * an opening and a closing line and indents the lines inside it. Writes after Close are dropped.
 * Trace file names are built from a prefix and the time, in a folder under local application data.
 */
using System;
using System.IO;
using Welvidor.BelviLix.Diagnostics;
using Xunit;

namespace BelviLix.Telemetry.Tests
{
    [Collection("Shared state")]
    public class TracingTests
    {
        [Fact]
        public void TraceIndentsInsideAFunctionAndDropsLinesAfterClose()
        {
            // A trace left open by another test is closed first, so Init can succeed.
            MTrace.Close();
            string file = Path.GetTempFileName();
            try
            {
                Assert.True(MTrace.Init(file));
                // A second Init fails while a trace is open.
                Assert.False(MTrace.Init(file + ".second"));
                using (MTrace.On.GetTraceFunc("Outer"))
                {
                    MTrace.On.WriteLine("inside");
                }
                MTrace.Close();
                MTrace.WriteLine("dropped");

                string[] lines = File.ReadAllLines(file);
                // Each line is cut at its first tab, so whatever comes before it is ignored; what
                // remains shows the braces and the two-space indent.
                Assert.Equal(new[] { "\t{ Outer", "\t  inside", "\t} Outer" }, Array.ConvertAll(lines, l => l.Substring(l.IndexOf('\t'))));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Theory]
        [InlineData("", "trace")]
        [InlineData("prefix", "prefix")]
        public void TraceFileIsNamedByPrefixAndTimeUnderLocalAppData(string prefix, string expected)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BelviLix.Telemetry.Tests");
            string name = TraceControl.GetTraceFileName("BelviLix.Telemetry.Tests", prefix);

            Assert.Equal(dir, Path.GetDirectoryName(name));
            Assert.Matches("^" + expected + @"_\d{4}-\d{2}-\d{2}_\d{2}-\d{2}-\d{2}\.txt$", Path.GetFileName(name));
            // GetTraceFileName creates the folder, and the test then removes it.
            Assert.True(Directory.Exists(dir));
            Directory.Delete(dir);
        }

        [Fact]
        public void TraceDirNeedsAFolder()
        {
            // An empty folder name is refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => TraceControl.GetTraceDirName("", false));
        }
    }
}
