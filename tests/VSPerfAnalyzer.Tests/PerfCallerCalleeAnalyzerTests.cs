/*
 * These xUnit tests write small reports in three CSV layouts to a temporary file and check what
 * PerfCallerCalleeAnalyzer extracts from them. They cover root entries, callers, callees, entry
 * points and the ordering by exclusive value. Each report is a run of blocks: a Root line followed
 * by Caller or Callee lines for that function. The Analyze helper deletes the file before any
 * assertion runs, so these tests also require the analyzer to read everything in its constructor.
 */
using System;
using System.IO;
using System.Linq;
using VSPerfAnalyzer;
using Xunit;

namespace VSPerfAnalyzer.Tests
{
    public class PerfCallerCalleeAnalyzerTests
    {
        // VS2010 sampling: Type, Function Name, Inclusive Samples, Exclusive Samples, Inclusive Samples %, Exclusive Samples %
        static readonly string[] SamplingReport =
        {
            "Type,Function Name,Inclusive Samples,Exclusive Samples,Inclusive Samples %,Exclusive Samples %",
            "\"Root\",\"App.Main\",100,5,\"100,00\",\"5,00\"",
            "\"Callee\",\"App.Work\",60,40,\"60,00\",\"40,00\"",
            "",
            "\"Callee\",\"App.Idle\",35,35,\"35,00\",\"35,00\"",
            "\"Root\",\"App.Work\",60,40,\"60,00\",\"40,00\"",
            "\"Caller\",\"App.Main\",60,40,\"60,00\",\"40,00\"",
            "\"Root\",\"App.Idle\",35,35,\"35,00\",\"35,00\"",
            "\"Caller\",\"App.Main\",35,35,\"35,00\",\"35,00\"",
        };

        // PerfCallerCalleeAnalyzer reads the file as MainWindow.AnalyzeFile hands it on
        static PerfCallerCalleeAnalyzer Analyze(params string[] lines)
        {
            string filename = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(filename, lines);
                // The analyzer has to finish reading here, because the file is gone once the
                // finally block runs.
                return new PerfCallerCalleeAnalyzer(filename);
            }
            finally
            {
                // Runs even when the constructor throws, so no temporary file is left behind.
                File.Delete(filename);
            }
        }

        [Fact]
        public void SamplingReportGivesEntryPointsCalleesAndCallers()
        {
            var analyzer = Analyze(SamplingReport);

            Assert.False(analyzer.IsEmpty);
            Assert.Equal(Tuple.Create("Root", "App.Main", 100.0, 5.0), analyzer.Find("App.Main").Item1);
            // App.Main is the only function whose block has no Caller line, which makes it the
            // only entry point.
            Assert.Equal(new[] { "App.Main" }, analyzer.FindPotentialThreads.ToArray());
            // Callees come back in file order, and the blank line between them does not end
            // App.Main's block.
            Assert.Equal(new[] { "App.Work", "App.Idle" }, analyzer.FindCallees("App.Main").Select(c => c.Item2).ToArray());
            Assert.Equal(new[] { "App.Main" }, analyzer.FindCallers("App.Work").Select(c => c.Item2).ToArray());
            Assert.Empty(analyzer.FindCallers("App.Main"));
        }

        [Fact]
        public void TopCalleesComeLargestExclusiveFirst()
        {
            var analyzer = Analyze(SamplingReport);

            // The exclusive values are App.Work 40, App.Idle 35 and App.Main 5, so the descending
            // order is Work, Idle, Main.
            Assert.Equal(new[] { "App.Work", "App.Idle", "App.Main" }, analyzer.TopCallees.ToArray());
        }

        [Fact]
        public void Instrumentation2012ReportTakesItsLastTwoColumns()
        {
            // This layout has five columns. Its tuple takes the last two percentages, so
            // "100,00","20,00" become 100.0 and 20.0, and the call count 1 is ignored.
            var analyzer = Analyze(
                "\"Type\",\"Function Name\",\"Number of Calls\",\"Elapsed Inclusive Time %\",\"Elapsed Exclusive Time %\"",
                "\"Root\",\"Lib.Run\",1,\"100,00\",\"20,00\"",
                "\"Callee\",\"Lib.Step\",3,\"80,00\",\"80,00\"",
                "\"Root\",\"Lib.Step\",3,\"80,00\",\"70,00\"",
                "\"Caller\",\"Lib.Run\",3,\"80,00\",\"70,00\"");

            Assert.Equal(Tuple.Create("Root", "Lib.Run", 100.0, 20.0), analyzer.Find("Lib.Run").Item1);
            // The callee line for Lib.Step says 80 exclusive but its Root line says 70, so Find
            // reports the Root line's values.
            Assert.Equal(Tuple.Create("Root", "Lib.Step", 80.0, 70.0), analyzer.Find("Lib.Step").Item1);
        }

        [Fact]
        public void Instrumentation2010ReportTakesItsLastTwoColumns()
        {
            // This layout has eight columns and no header. The expected values come from the last
            // two columns, 100 and 10, not from the counts 900, 90 and 880.
            var analyzer = Analyze(
                "\"Root\",\"Svc.Start\",1,900,90,880,\"100,00\",\"10,00\"",
                "\"Callee\",\"Svc.Loop\",4,810,0,800,\"90,00\",\"0,00\"",
                "\"Root\",\"Svc.Loop\",4,810,720,800,\"90,00\",\"80,00\"",
                "\"Caller\",\"Svc.Start\",4,810,720,800,\"90,00\",\"80,00\"");

            Assert.Equal(Tuple.Create("Root", "Svc.Start", 100.0, 10.0), analyzer.Find("Svc.Start").Item1);
            // The Caller line inside Svc.Loop's block supplies Svc.Start.
            Assert.Equal(new[] { "Svc.Start" }, analyzer.FindCallers("Svc.Loop").Select(c => c.Item2).ToArray());
        }

        [Fact]
        public void EmptyFileOrNoReportIsEmpty()
        {
            // A report with no lines gives an empty analyzer.
            Assert.True(Analyze().IsEmpty);
            // Lines in none of the three layouts also give an empty analyzer rather than an
            // exception.
            Assert.True(Analyze("Type,Function Name", "not,a,report").IsEmpty);
        }
    }
}
