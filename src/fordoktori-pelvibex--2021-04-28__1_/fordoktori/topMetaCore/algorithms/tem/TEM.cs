/*
 * Keeps one key vector per population member and, on each pass, decodes every vector, evaluates
 * it, improves it by local search and writes the optimum back into the keys before offering it as
 * the new best. The best member of the pass is then found. If no new overall best has appeared for
 * mMax passes, every other member gets random keys. Otherwise charges and forces are computed from
 * all keys first, and only then does each non-best member either get random keys, when a better
 * member is within dMax, or move along its force. The key vectors are changed in place and are
 * owned by the caller.
 */
using System;
using System.Linq;

namespace topMetaCore.algorithms.tem
{
    // Birbil and Fang's electromagnetism-like mechanism, each point moved to its local optimum
    public class TEM<T> : TSensitiveMetaheuristic where T : TargetSolution, ITargetSolutionTEM
    {
        private readonly int dMax;             // A point this close to a better one gets fresh keys
        private readonly int mMax;             // Iterations without a new best before fresh keys for all but the best
        private readonly int populationSize;
        private readonly T solution;
        private readonly TEMPoint[] temPoints;

        public TEM(bool minimization, int maxEvaluation, int maxTime, int dMax, int mMax, int populationSize,
            int randomSeed, T solution, TEMPoint[] temPoints, TargetProblem problem)
            : base("tem", minimization, maxEvaluation, maxTime, randomSeed, problem)
        {
            this.dMax = dMax;
            this.mMax = mMax;
            this.populationSize = populationSize;
            this.solution = solution;
            this.temPoints = temPoints;
        }

        public override void Optimize()
        {
            StartRun();
            var solutions = new T[populationSize];
            for (int i = 0; i < populationSize; i++)
            {
                // Every member starts as a copy of the template, and its contents are rebuilt from
                // its point on each pass.
                solutions[i] = (T)solution.Copy();
            }

            int m = 0;
            while (!StopConditionMet())
            {
                // This compares references: UpdateBest stores a new copy only on improvement, so
                // the same reference means no new best this pass. On the first pass it is null,
                // which counts as a change.
                var previousBest = bestSolution;
                // The budget is checked between members; a pass cut short breaks out below, before
                // forces would mix decoded and stale solutions.
                for (int i = 0; i < populationSize && !StopConditionMet(); i++)
                {
                    solutions[i].DecodeFromTEMPoint(temPoints[i]);
                    solutions[i].Evaluate();
                    solutions[i].LocalSearch();
                    // Writing back makes the point's keys decode to the local optimum, so the
                    // forces act on the improved solutions.
                    solutions[i].UpdateTEMPoint(temPoints[i]);
                    UpdateBest(solutions[i]);
                }
                if (StopConditionMet())
                {
                    break;
                }

                int best = 0;
                for (int i = 1; i < populationSize; i++)
                {
                    // On ties the lowest index stays best.
                    if (IsBetter(solutions[i], solutions[best]))
                    {
                        best = i;
                    }
                }

                m = bestSolution == previousBest ? m + 1 : 0;
                // Worked example with mMax 5: after five passes with no new best, the other
                // members get random keys and this pass skips the force step.
                if (m >= mMax)
                {
                    m = 0;
                    for (int i = 0; i < populationSize; i++)
                    {
                        if (i != best)
                        {
                            RandomKeys(temPoints[i]);
                        }
                    }
                    continue;
                }

                // All forces come from the same snapshot of positions, because no point moves
                // until every force is known.
                var charges = Charges(solutions, best);
                var forces = new double[populationSize][];
                for (int i = 0; i < populationSize; i++)
                {
                    forces[i] = Force(i, solutions, charges);
                }
                for (int i = 0; i < populationSize; i++)
                {
                    if (i == best)
                    {
                        continue;
                    }
                    // The best member never moves, which keeps its keys, and thus its solution,
                    // for the next pass.
                    if (HasBetterNeighbour(i, solutions))
                    {
                        RandomKeys(temPoints[i]);
                    }
                    else
                    {
                        Move(temPoints[i], forces[i]);
                    }
                }
            }
            EndRun();
        }

        // q_i = exp(-D (f_b - f_i) / sum_k (f_b - f_k)), all 1 when the fitnesses are equal
        private double[] Charges(T[] solutions, int best)
        {
            // Absolute gaps work for minimization and maximization alike; the best member's gap is
            // 0, so its charge is 1.
            var gaps = solutions.Select(s => Math.Abs(solutions[best].FitnessValue - s.FitnessValue)).ToArray();
            double sum = gaps.Sum();
            int D = temPoints[best].Dimension();
            // Worked example: D 12 and gaps 0, 2 and 6 give a sum of 8 and charges 1, exp(-3) ≈
            // 0.050 and exp(-9) ≈ 0.00012.
            return gaps.Select(g => sum == 0 ? 1.0 : Math.Exp(-D * g / sum)).ToArray();
        }

        // Attraction towards the better points, repulsion from the others
        private double[] Force(int i, T[] solutions, double[] charges)
        {
            var x = temPoints[i].X;
            var force = new double[x.Length];
            for (int j = 0; j < populationSize; j++)
            {
                if (j == i)
                {
                    continue;
                }
                var y = temPoints[j].X;
                double squared = 0;
                for (int d = 0; d < x.Length; d++)
                {
                    squared += (y[d] - x[d]) * (y[d] - x[d]);
                }
                // A point with identical keys adds nothing, which also avoids dividing by zero.
                if (squared == 0)
                {
                    continue;
                }
                // Ties count as worse, so an equally fit member repels.
                double sign = IsBetter(solutions[j], solutions[i]) ? 1 : -1;
                for (int d = 0; d < x.Length; d++)
                {
                    // The difference vector is not normalized, so each contribution shrinks as
                    // 1/distance and is scaled by both charges.
                    force[d] += sign * (y[d] - x[d]) * charges[i] * charges[j] / squared;
                }
            }
            return force;
        }

        // Each key moves a random share of its room towards 1 or 0, along the normalized force
        private void Move(TEMPoint point, double[] force)
        {
            // A zero force leaves the point unchanged.
            double norm = Math.Sqrt(force.Sum(f => f * f));
            if (norm == 0)
            {
                return;
            }
            double lambda = RandomNumbers.NextDouble();
            for (int d = 0; d < force.Length; d++)
            {
                double step = lambda * force[d] / norm;
                // With |step| < 1, a key in [0, 1] stays in [0, 1]: from 0.8, step 0.5 gives 0.8 +
                // 0.5·0.2 = 0.9, and step −0.5 gives 0.8 − 0.4 = 0.4.
                point.X[d] += step > 0 ? step * (1 - point.X[d]) : step * point.X[d];
            }
        }

        private bool HasBetterNeighbour(int i, T[] solutions)
        {
            for (int j = 0; j < populationSize; j++)
            {
                // j equal to i never qualifies, because IsBetter is strict.
                if (IsBetter(solutions[j], solutions[i]) && solutions[i].SolutionCodeDistance(solutions[j]) <= dMax)
                {
                    return true;
                }
            }
            return false;
        }

        private static void RandomKeys(TEMPoint point)
        {
            for (int d = 0; d < point.X.Length; d++)
            {
                point.X[d] = RandomNumbers.NextDouble();
            }
        }

        protected override string Parameters()
        {
            return "dMax=" + dMax + " mMax=" + mMax + " populationSize=" + populationSize;
        }
    }
}
