/*
 * Base class for budgeted metaheuristics: it holds the evaluation and time limits, the best
 * solution so far and a log of each improvement. A subclass's Optimize calls StartRun first, tests
 * StopConditionMet in its loops, hands each candidate to UpdateBest and calls EndRun last.
 * ToString and PrintToFile then format the result. They read bestSolution, so at least one
 * UpdateBest call must come before them. Evaluations are counted from a static counter shared by
 * all solutions, minus a snapshot taken at StartRun, so earlier runs in the same process do not
 * count.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace topMetaCore.algorithms
{
    // A metaheuristic that stops after maxEvaluation evaluations or maxTime seconds
    public abstract class TSensitiveMetaheuristic
    {
        protected readonly string name;
        protected readonly bool minimization;   // true: lower fitness is better
        protected readonly int maxEvaluation;
        protected readonly int maxTime;         // In seconds
        protected readonly int randomSeed;
        protected readonly TargetProblem problem;
        /// <summary>
        /// Null until the first UpdateBest call.
        /// </summary>
        protected TargetSolution bestSolution;

        private readonly Stopwatch stopwatch = new Stopwatch();
        private long startEvaluations;
        private readonly List<string> improvements = new List<string>();   // Elapsed ms, evaluations and fitness of each new best

        protected TSensitiveMetaheuristic(string name, bool minimization, int maxEvaluation, int maxTime, int randomSeed, TargetProblem problem)
        {
            this.name = name;
            this.minimization = minimization;
            this.maxEvaluation = maxEvaluation;
            this.maxTime = maxTime;
            this.randomSeed = randomSeed;
            this.problem = problem;
        }

        protected long Evaluations
        {
            // Worked example: 1500 evaluations before StartRun and 1700 now gives 200 for this
            // run.
            get => TargetSolution.Evaluations - startEvaluations;
        }

        public abstract void Optimize();

        // The algorithm's own parameters, for the result
        protected abstract string Parameters();

        protected void StartRun()
        {
            // This must run before any StopConditionMet or UpdateBest call; otherwise the
            // evaluation count and the times in the log include work done before the run.
            this.startEvaluations = TargetSolution.Evaluations;
            this.stopwatch.Restart();
        }

        protected void EndRun()
        {
            this.stopwatch.Stop();
        }

        protected bool StopConditionMet()
        {
            // Either limit ends the run; with maxTime 0 the first check already stops it.
            return Evaluations >= maxEvaluation || stopwatch.Elapsed.TotalSeconds >= maxTime;
        }

        protected bool IsBetter(TargetSolution solution, TargetSolution than)
        {
            // Equal fitness is never better, so a tie neither replaces the best nor adds an
            // improvement line.
            return minimization ? solution.FitnessValue < than.FitnessValue : solution.FitnessValue > than.FitnessValue;
        }

        // Keeps a copy of the solution when it is better than the best so far
        protected void UpdateBest(TargetSolution solution)
        {
            if (bestSolution == null || IsBetter(solution, bestSolution))
            {
                // A copy, so later changes to the live solution leave the stored best untouched.
                bestSolution = solution.Copy();
                improvements.Add(stopwatch.ElapsedMilliseconds + " " + Evaluations + " " + solution.FitnessValue);
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(name + " " + Parameters() + " minimization=" + minimization + " maxEvaluation=" + maxEvaluation
                + " maxTime=" + maxTime + " randomSeed=" + randomSeed);
            sb.AppendLine(problem.ToString());
            sb.AppendLine("Best fitness: " + bestSolution.FitnessValue);
            sb.AppendLine("Evaluations: " + Evaluations);
            sb.AppendLine("Elapsed ms: " + stopwatch.ElapsedMilliseconds);
            sb.Append("Best solution: " + bestSolution.SolutionCode());
            return sb.ToString();
        }

        // Writes the result and the improvements into <input file name>.<algorithm>.<randomSeed>.txt
        public void PrintToFile()
        {
            var sb = new StringBuilder();
            sb.AppendLine(this.ToString());
            sb.AppendLine("Improvements (elapsed ms, evaluations, fitness):");
            foreach (var improvement in improvements)
            {
                sb.AppendLine(improvement);
            }
            // The path is relative, so the file goes into the current working directory and
            // replaces any earlier file of the same name; betweeness12.txt, tvns and seed 1 give
            // betweeness12.tvns.1.txt.
            File.WriteAllText(Path.GetFileNameWithoutExtension(problem.InputFile) + "." + name + "." + randomSeed + ".txt", sb.ToString());
        }
    }
}
