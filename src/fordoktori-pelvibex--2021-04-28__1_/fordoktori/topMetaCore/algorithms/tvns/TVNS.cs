/*
 * Starts from a local optimum of a copy of the template, then repeatedly shakes the current
 * solution at distance k and applies local search to the result. A strictly better result becomes
 * current and resets k and both counters. Otherwise m counts failures at k, k grows after mMax
 * failures, and after k passes K a full cycle is counted in md. After mdMax failed cycles, current
 * restarts from a random solution. The run ends on the evaluation or time budget, or once
 * maxLocalOptima local searches have been done.
 */
using System;

namespace topMetaCore.algorithms.tvns
{
    // Variable neighbourhood search over the shaking distances k = 1..K
    public class TVNS<T> : TSensitiveMetaheuristic where T : TargetSolution, ITargetSolutionTVNS
    {
        private readonly double kMax;          // The largest shaking distance, as a fraction of the solution's size
        private readonly int mMax;             // Failed shakings at one k before k grows
        private readonly int mdMax;            // Failed cycles over all k in a row before a restart
        private readonly int maxLocalOptima;   // Local searches of a run
        private readonly T solution;

        public TVNS(bool minimization, int maxEvaluation, int maxTime, double kMax, int mMax, int mdMax, int randomSeed,
            int maxLocalOptima, T solution, TargetProblem problem)
            : base("tvns", minimization, maxEvaluation, maxTime, randomSeed, problem)
        {
            this.kMax = kMax;
            this.mMax = mMax;
            this.mdMax = mdMax;
            this.maxLocalOptima = maxLocalOptima;
            this.solution = solution;
        }

        public override void Optimize()
        {
            StartRun();
            // Worked example: kMax 0.3 with a normalizer of 12 gives round(3.6) = 4; the result is
            // never below 1.
            int K = Math.Max(1, (int)Math.Round(kMax * solution.DistanceNormalizer()));
            T current = (T)solution.Copy();
            current.Evaluate();
            current.LocalSearch();
            // The first local search counts as one local optimum.
            int localOptima = 1;
            UpdateBest(current);

            int k = 1, m = 0, md = 0;
            while (!StopConditionMet() && localOptima < maxLocalOptima)
            {
                T shaken = (T)current.Copy();
                // The return value is not used; the shaken copy goes on to local search either
                // way.
                shaken.Randomize(k);
                shaken.LocalSearch();
                localOptima++;
                if (IsBetter(shaken, current))
                {
                    current = shaken;
                    UpdateBest(current);
                    k = 1; m = 0; md = 0;
                    continue;
                }

                // Worked example with mMax 3: the third failed shake at one k moves on to k + 1.
                if (++m < mMax)
                {
                    continue;
                }
                m = 0;
                if (++k <= K)
                {
                    continue;
                }
                k = 1;
                if (++md >= mdMax)
                {
                    md = 0;
                    // The restart overwrites current in place and reaches the best only if
                    // UpdateBest finds it better.
                    current.RandomInit();
                    current.LocalSearch();
                    localOptima++;
                    UpdateBest(current);
                }
            }
            EndRun();
        }

        protected override string Parameters()
        {
            return "kMax=" + kMax + " mMax=" + mMax + " mdMax=" + mdMax + " maxLocalOptima=" + maxLocalOptima;
        }
    }
}
