/*
 * Runs the console program end to end through its assembly entry point and checks what it prints
 * and the result file it writes. Run swaps the console writer for a StringWriter, invokes Main
 * with the given arguments, rethrows the program's own exception out of the reflection wrapper,
 * and restores the console in every case. The constructor moves the process into a new temporary
 * directory, so each relative result file lands where the test can find it. The working directory
 * is process-wide state, so the tests cannot run in parallel.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

// The tests share RandomNumbers, the console and the working directory
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace maximumBetweenessApp.Tests
{
    // Each job as a user runs it, through Program's own Main, in a fresh working directory
    public class ProgramTests
    {
        // 12 items and 30 triples that one order satisfies in full
        private static readonly string Instance = Path.Combine(AppContext.BaseDirectory, "betweeness12.txt");
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty directory,
        /// and the result file paths are built from it.
        /// </summary>
        private readonly string directory = Directory.CreateTempSubdirectory().FullName;

        public ProgramTests()
        {
            Directory.SetCurrentDirectory(directory);
        }

        private static string Run(params string[] args)
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Main takes a string array, so the whole array goes in as the single element of
                // the argument array.
                typeof(Program).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                // Rethrowing the inner exception lets Assert.Throws<Exception> match the program's
                // own exception instead of the reflection wrapper.
                throw e.InnerException;
            }
            finally
            {
                // Restoring in finally keeps a failing run from leaving later tests writing into
                // this test's StringWriter.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void TvnsFindsTheBestOrderAndWritesItsImprovements()
        {
            // The expected file name follows PrintToFile's pattern: input name without extension,
            // algorithm name, then seed 1.
            var output = Run("tvns", "false", "200", "100000", "10", "0.3", "3", "3", "1", Instance, "FirstImprovement");

            Assert.Contains("Best fitness: 30", output);
            var result = File.ReadAllText(Path.Combine(directory, "betweeness12.tvns.1.txt"));
            // The console text must be the exact beginning of the file, with the improvement lines
            // following it.
            Assert.StartsWith(output, result);
            Assert.Contains("Improvements", result);
            // The last improvement line ends with fitness 30, all 30 triples satisfied.
            Assert.EndsWith(" 30", result.Trim());
        }

        [Fact]
        public void TemFindsTheBestOrder()
        {
            var output = Run("tem", "false", "10", "5000", "10", "3", "5", "1", Instance, "BestImprovement");

            Assert.Contains("Best fitness: 30", output);
            Assert.StartsWith(output, File.ReadAllText(Path.Combine(directory, "betweeness12.tem.1.txt")));
        }

        [Fact]
        public void PopVNSFindsTheBestOrderAndPrintsItsParameters()
        {
            var output = Run("popvns", "2", "3", "3", "4", "BestImprovement", "1", "20", "1", "true", Instance);

            Assert.Contains("Parameters: popvns 2 3 3 4 BestImprovement 1 20 1 true " + Instance, output);
            Assert.Contains("Best fitness: 30", output);
        }

        [Fact]
        public void TvnsStopsAfterMaxLocalOptima()
        {
            var watch = Stopwatch.StartNew();
            Run("tvns", "false", "20", "1000000000", "30", "0.3", "3", "3", "1", Instance, "BestImprovement");

            // The huge argument would keep the run going for far longer, so finishing within 30
            // seconds shows another limit ended it.
            Assert.True(watch.Elapsed.TotalSeconds < 30);
        }

        [Fact]
        public void WrongCommandLinesAreRejected()
        {
            Assert.StartsWith("Incorrect usage, algorithm type is missing", Assert.Throws<Exception>(() => Run()).Message);
            Assert.Equal("Unrecognized algorithm ga", Assert.Throws<Exception>(() => Run("ga")).Message);
            // tem's shorter argument list given to tvns is rejected with tvns's usage text, and
            // tvns's longer list given to tem gets tem's.
            Assert.StartsWith("Incorrect usage: *.exe tvns",
                Assert.Throws<Exception>(() => Run("tvns", "false", "10", "5000", "10", "3", "5", "1", Instance, "BestImprovement")).Message);
            Assert.StartsWith("Incorrect usage: *.exe tem",
                Assert.Throws<Exception>(() => Run("tem", "false", "200", "100000", "10", "0.3", "3", "3", "1", Instance, "FirstImprovement")).Message);
        }
    }
}
