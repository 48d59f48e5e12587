/*
 * Runs a variable neighbourhood search on each member of numOfPopulations populations, each with
 * as many members as subPops, until timeMax seconds pass. The first population improves the given
 * subPops objects themselves; the others start from random copies. Every member keeps its own
 * shaking distance and failure count. A shaken copy of the member goes through local search, is
 * pulled back within mdMax of it, and is evaluated; it replaces the member only on strictly higher
 * fitness. The result is printed to the console, and no file is written.
 */
using System;
using System.Diagnostics;
using topMetaCore;

namespace tvnsApp.algorithms.popvns
{
    // Variable neighbourhood search on each member of several populations, maximizing the fitness
    public class PopVNS<T> where T : TargetSolution, ITargetSolutionPopVNS
    {
        private readonly int numOfPopulations;
        private readonly int dMax;        // The largest shaking distance
        private readonly int mMax;        // Failed tries at one distance before it grows
        private readonly int timeMax;     // In seconds
        private readonly int mdMax;       // How far a new local optimum may lie from the member it replaces
        private readonly bool properLongMeasurement;   // true: every new best is printed when it is found
        private readonly T[] subPops;
        private readonly TargetProblem problem;
        private readonly string parameters;

        public PopVNS(int numOfPopulations, int dMax, int mMax, int timeMax, int mdMax, bool properLongMeasurement,
            T[] subPops, TargetProblem problem, string parameters)
        {
            this.numOfPopulations = numOfPopulations;
            this.dMax = dMax;
            this.mMax = mMax;
            this.timeMax = timeMax;
            this.mdMax = mdMax;
            this.properLongMeasurement = properLongMeasurement;
            this.subPops = subPops;
            this.problem = problem;
            this.parameters = parameters;
        }

        public void Optimize()
        {
            var stopwatch = Stopwatch.StartNew();
            T best = null;
            var populations = new T[numOfPopulations][];
            // Indexed by population and member; each distance starts at 1.
            var distances = new int[numOfPopulations, subPops.Length];
            var failures = new int[numOfPopulations, subPops.Length];
            for (int p = 0; p < numOfPopulations; p++)
            {
                populations[p] = new T[subPops.Length];
                for (int i = 0; i < subPops.Length; i++)
                {
                    var member = subPops[i];
                    // Population 0 keeps the caller's objects, so LocalSearch changes them.
                    if (p > 0)
                    {
                        member = (T)member.Copy();
                        member.RandomInit();
                    }
                    member.LocalSearch();
                    populations[p][i] = member;
                    distances[p, i] = 1;
                    // With best still null, Better returns a copy of the member.
                    best = Better(member, best, stopwatch);
                }
            }

            while (stopwatch.Elapsed.TotalSeconds < timeMax)
            {
                // Time is checked only before each population, so the last sweep may run past
                // timeMax.
                for (int p = 0; p < numOfPopulations && stopwatch.Elapsed.TotalSeconds < timeMax; p++)
                {
                    for (int i = 0; i < subPops.Length; i++)
                    {
                        var x = populations[p][i];
                        var y = (T)x.Copy();
                        // The member itself is the only restricting solution.
                        var restricting = new TargetSolution[] { x };
                        if (y.Randomize(distances[p, i], restricting))
                        {
                            y.LocalSearch();
                            // A candidate that cannot be brought within mdMax of the member counts
                            // as a failure.
                            if (y.ModifyToResrictingSolutions(restricting, mdMax))
                            {
                                // Evaluating after the pull-back means the fitness compared below
                                // belongs to the final, modified candidate.
                                y.Evaluate();
                                if (y.FitnessValue > x.FitnessValue)
                                {
                                    populations[p][i] = y;
                                    distances[p, i] = 1;
                                    failures[p, i] = 0;
                                    best = Better(y, best, stopwatch);
                                    continue;
                                }
                            }
                        }

                        if (++failures[p, i] >= mMax)
                        {
                            failures[p, i] = 0;
                            // Worked example with dMax 3: the distance runs 1, 2, 3 and then wraps
                            // back to 1.
                            distances[p, i] = distances[p, i] >= dMax ? 1 : distances[p, i] + 1;
                        }
                    }
                }
            }

            Console.WriteLine("Parameters: " + parameters);
            Console.WriteLine(problem);
            // best is set during setup only when there is at least one population with at least
            // one member.
            Console.WriteLine("Best fitness: " + best.FitnessValue);
            Console.WriteLine("Elapsed ms: " + stopwatch.ElapsedMilliseconds);
            Console.WriteLine("Best solution: " + best.SolutionCode());
        }

        // A copy of the solution when it is better than the best so far, else the best
        private T Better(T solution, T best, Stopwatch stopwatch)
        {
            // Ties keep the existing best, so lines are printed only on strict improvement.
            if (best != null && solution.FitnessValue <= best.FitnessValue)
            {
                return best;
            }
            if (properLongMeasurement)
            {
                Console.WriteLine(stopwatch.ElapsedMilliseconds + " " + solution.FitnessValue);
            }
            return (T)solution.Copy();
        }
    }
}
