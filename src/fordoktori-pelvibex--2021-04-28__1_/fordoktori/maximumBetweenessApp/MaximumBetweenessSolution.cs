/*
 * Represents a candidate ordering for a maximum betweenness instance and supplies the move,
 * distance and encoding operations that the TVNS, TEM and PopVNS metaheuristics call through their
 * interfaces. Fitness is recomputed in full by FitnessFunction, while local search scores each
 * pairwise swap of p incrementally with SwapDiff and then confirms the applied move against a full
 * evaluation. The array se is kept as the inverse of p, and pString as a comma-joined copy of p;
 * both are refreshed only by FitnessFunction, RecalculateSolutionCode or CopyTo. Distances between
 * solutions are swap (Cayley) distances parsed from pString, so RecalculateSolutionCode must run
 * after p changes before any distance is taken. The restricted moves predict each swap's ±1
 * distance change from cycle structure before committing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using topMetaCore;
using topMetaCore.algorithms.tem;
using tvnsApp.algorithms.popvns;
using topMetaCore.algorithms.tvns;

namespace maximumBetweenessApp
{
    /// <summary>
    /// Instances built from the same problem have arrays of equal length, which CopyTo relies on
    /// when it copies element by element.
    /// </summary>
    class MaximumBetweenessSolution : TargetSolution, ITargetSolutionTEM, ITargetSolutionPopVNS, ITargetSolutionTVNS
    {
        
        private int[] p;  // Representation with the permutation of items 
        /// <summary>
        /// Inverse of p, so se[p[x]] == x, valid only after FitnessFunction,
        /// RecalculateSolutionCode or CopyTo; ModifyToResrictingSolutions reads other solutions' se
        /// as their inverse permutation.
        /// </summary>
        private int[] se; // Sequence extension
        /// <summary>
        /// Read by SolutionCode, RawSolutionCode and SolutionCodeDistance; it lags behind p until
        /// RecalculateSolutionCode or CopyTo runs.
        /// </summary>
        private string pString;
        MaximumBetweenessProblem problem;

        /// <summary>
        /// Both arrays get the problem dimension, but p starts all zeros and pString null, so
        /// RandomInit, CopyTo or DecodeFromTEMPoint has to fill p before fitness or distances mean
        /// anything.
        /// </summary>
        public MaximumBetweenessSolution(MaximumBetweenessProblem targetProblem)
        {
            problem = targetProblem;
            p = new int[problem.Dimension()];
            se = new int[problem.Dimension()];
            this.feasible = false;
        }

        /// <summary>
        /// Repeats single swap moves until a full scan finds no improving swap, choosing the first
        /// improving swap in random order or the best one according to problem.LSType; each
        /// accepted move raises the integer fitness by at least 1.
        /// </summary>
        public override void LocalSearch()
        {
            while(true)
            {
                if (problem.LSType == LSType.FirstImprovement)
                {
                    if (First1Change())
                    {
                        continue;
                    }

                    return;
                } else if(problem.LSType == LSType.BestImprovement)
                {
                    if (Best1Change())
                    {
                        continue;
                    }

                    return;
                }
            }
            
        }

        /// <summary>
        /// Predicts the fitness change from exchanging p[i] and p[j], looking only at the triples
        /// in the union of problem.UT[i] and problem.UT[j], so a shared one counts once. Each is
        /// tested before and after the exchange: +1 if it becomes between, -1 if it stops. Example:
        /// values (1,5,3) with pi=5 in the middle and pj=3 last become (1,3,5), which was not
        /// between and now is, so +1.
        /// </summary>
        private int SwapDiff(int i, int j)
        {
            int k, n, t;

            int diff = 0;
            int pi = p[i];
            int pj = p[j];
            var incidences = this.problem.UT[i].Union(this.problem.UT[j]).ToList();
            for (int I = 0; I < incidences.Count; I++) // The incidences to item 'i' or item 'j'
            {
                // Each remaining triple can add at most 1, so once diff plus the remaining count
                // is negative the result cannot be positive; -1 is returned early and both callers
                // treat it as non-improving.
                if (diff + (incidences.Count - I) < 0)
                {
                    return -1;
                }

                int f = incidences[I];
                k = p[problem.TR(f, 0)];
                n = p[problem.TR(f, 1)];
                t = p[problem.TR(f, 2)];
                var dir1 = (k < n && n < t) || (k > n && n > t);
                var kk = k;
                var nn = n;
                var tt = t;
                // Positions in p are distinct, so at most one of k, n, t equals pj and at most one
                // equals pi; each else-if chain therefore replaces a single entry.
                if (k == pj)
                {
                    kk = pi;
                }
                else if (n == pj)
                {
                    nn = pi;
                }
                else if (t == pj)
                {
                    tt = pi;
                }

                if (k == pi)
                {
                    kk = pj;
                }
                else if (n == pi)
                {
                    nn = pj;
                }
                else if (t == pi)
                {
                    tt = pj;
                }
                var dir2 = (kk < nn && nn < tt) || (kk > nn && nn > tt);
                if (dir1 && !dir2)
                {
                    diff--;
                }
                else if(!dir1 && dir2)
                {
                    diff++;
                }

            }
            return diff;
        }

        /// <summary>
        /// Scores every unordered pair once (j &lt; i) and keeps the swap with the largest strict
        /// gain, with ties keeping the pair found first. The chosen swap is applied, fitness is
        /// recomputed in full, and an exception is thrown if it differs from the prediction.
        /// Returns false with p unchanged when no swap improves.
        /// </summary>
        private bool Best1Change()
        {
            int best1, best2;
            best1 = best2 = -1;
            double bestFitness = fitnessValue.Value;

            for (int i = 1; i < p.Length; i++)
            {
                for (int j = 0; j < i; j++)
                {
                    var df = SwapDiff(i, j);
                    var newFitness = fitnessValue.Value + df;
                    if (newFitness > bestFitness)
                    {
                        bestFitness = newFitness;
                        df = SwapDiff(i, j);
                        best1 = i;
                        best2 = j;
                    }
                }
            }

            if (best1 != -1)
            {
                int temp;
                temp = p[best1];
                p[best1] = p[best2];
                p[best2] = temp;
                this.Evaluate();
                if (bestFitness != fitnessValue.Value)
                {
                    throw new Exception("Fast best 1 improvement does not work well.");
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Starts i and j at random and walks both cyclically, applying the first swap with a
        /// positive predicted gain and checking it against full evaluation. Only pairs with j &lt;
        /// i are scored, so each unordered pair is tried once per full scan, and when i is 0 every
        /// j is skipped.
        /// </summary>
        private bool First1Change()
        {
            int i = 0, j;
            var startFitness = fitnessValue.Value;
            i = RandomNumbers.NextInteger(p.Length);
            var iStart = i;
            do
            {
                j = RandomNumbers.NextInteger(p.Length);
                var jStart = j;
                do
                {

                    if (j >= i)
                    {
                        j = (j + 1) % p.Length;
                        continue;
                    }

                    // The feasibility of the change is ignored, the fitness value is calculated
                    var df = SwapDiff(i, j);
                    if (df > 0)
                    {
                        int temp;
                        temp = p[i];
                        p[i] = p[j];
                        p[j] = temp;
                        this.Evaluate();

                        if (startFitness + df != fitnessValue.Value)
                        {
                            throw new Exception("Fast first 1 improvement does not work well.");
                        }
                        return true;
                    }

                    j = (j + 1) % p.Length;
                } while (j != jStart);
                i = (i+1)%p.Length;
            } while (i != iStart);
            return false;
        }

        /// <summary>
        /// The copy is built on the same problem and filled by CopyTo, so it has its own arrays
        /// rather than sharing this solution's.
        /// </summary>
        public override TargetSolution Copy()
        {
            var newTs = new MaximumBetweenessSolution(this.problem);
            this.CopyTo(newTs);
            return newTs;
        }

        public override void CopyTo(TargetSolution destination)
        {
            base.CopyTo(destination);
            var destinationTs = (MaximumBetweenessSolution)destination;
            for (int i = 0; i < destinationTs.p.Length; i++)
            {
                destinationTs.p[i] = this.p[i];
                destinationTs.se[i] = this.se[i];
            }
            destinationTs.pString = this.pString;
        }

        /// <summary>
        /// Refreshes se as the inverse of p, then for each i below problem.NT counts 1 when the
        /// three p values selected through problem.TR(i, 0..2) are strictly monotone with the
        /// middle one between the others. For example 2,4,7 and 7,4,2 count, but 4,2,7 does not.
        /// The count is stored as both fitness and objective.
        /// </summary>
        public override double FitnessFunction()
        {
            double cost = 0;
            int k, n, t;

            for (int i = 0; i < p.Length; i++)
            {
                se[p[i]] = i;
            }

            for (int i = 0; i < problem.NT; i++)
            {
                k = p[problem.TR(i, 0)];
                n = p[problem.TR(i, 1)];
                t = p[problem.TR(i, 2)];
                var dir1 = (k < n && n < t && k != n && n != t) || (k > n && n > t && k != n && n != t);
                if (dir1)
                {
                    cost++;
                }
            }

            fitnessValue = cost;
            objectiveValue = cost;
            return (double)fitnessValue;
        }

        /// <summary>
        /// Sorting the identity indices by independent uniform random keys gives a random ordering,
        /// which is then evaluated.
        /// </summary>
        public override void RandomInit()
        {
            // By default the permutation is intialized with the identity permutation
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = i;
            }

            // A random array of same length as the permutation is generated
            double[] randInd = new double[p.Length];
            for (int i = 0; i < randInd.Length; i++)
            {
                randInd[i] = RandomNumbers.NextDouble();
            }

            // Sorting of the permutation array based on the sorting of the random array
            Array.Sort(p, (i, j) => randInd[i].CompareTo(randInd[j]));

            Evaluate();
        }

        /// <summary>
        /// Splits on commas, skipping empty entries; int.Parse throws on any piece that is not an
        /// integer.
        /// </summary>
        private int[] DecodeToPermutation(string code)
        {
            return code.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select((x) => int.Parse(x)).ToArray();
        }

        /// <summary>
        /// Call this after any direct edit of p, because SolutionCode and every distance read
        /// pString rather than p.
        /// </summary>
        public override void RecalculateSolutionCode()
        {
            this.pString = String.Join(",", p);
            for (int i = 0; i < p.Length; i++)
            {
                se[p[i]] = i;
            }
        }

        public override string SolutionCode()
        {
            return this.pString;
        }

        public override double[] SolutionDoubleArray()
        {
            return this.p.Select(x => (double)x).ToArray();
        }

        /// <summary>
        /// A swap distance between permutations of n items is at most n-1, so dividing by the
        /// dimension keeps normalized distances below 1.
        /// </summary>
        public override double DistanceNormalizer()
        {
            return problem.Dimension();
        }

        /// <summary>
        /// Predicts how swapping p[i] and p[j] changes the swap distance to a solution whose
        /// inverse is given, by walking the cycle of x -&gt; inverse[p[x]] that contains i.
        /// Example: p=[1,0,2] against the identity (inverse [0,1,2]): starting from i=0 the walk
        /// reaches 1, so with j=1 it returns -1, and the swap does make the two equal.
        /// </summary>
        private double SwapSolutionDistanceDifference(int[] solInversePermutation, int i, int j)
        {
            if (i == j) return 0;
            // Swapping items i and j splits their cycle when they share one, else it joins their two cycles
            for (int item = solInversePermutation[p[i]]; item != i; item = solInversePermutation[p[item]])
            {
                if (item == j) return -1;
            }
            return 1;
        }

        /// <summary>
        /// Moves this solution by swaps until its largest distance to the restricting solutions is
        /// at most maxDist and returns true, or returns false once no admissible swap remains.
        /// Predictions use the restricting solutions' se arrays as inverses and exact distances use
        /// pString, so both must be current in every solution involved.
        /// </summary>
        public bool ModifyToResrictingSolutions(TargetSolution[] restrictingSols, double maxDist)
        {
            double max = 0.0;
            double summed = 0.0;

            double[] restSolDistances = new double[restrictingSols.Length];
            for (int i = 0; i < restrictingSols.Length; i++)
            {
                var restSol = restrictingSols[i];
                var restDist = this.SolutionCodeDistance(restSol);
                restSolDistances[i] = restDist;
                summed += restDist;
                if (restDist > max)
                {
                    max = restDist;
                }
            }
            if (max <= maxDist)
            {
                return true;
            }

            var hasChange = true;
            while (hasChange)
            {
                hasChange = false;
                var start1 = RandomNumbers.NextInteger(this.p.Length);
                var loop1 = start1;
                do
                {
                    var start = RandomNumbers.NextInteger(this.p.Length);
                    var loop2 = start;
                    do
                    {
                        if (loop2 >= loop1)
                        {
                            loop2 = (loop2 + 1) % this.p.Length;
                            continue;
                        }

                        bool choosable = true;
                        double newSummed = 0;
                        double newMax = 0;
                        for (int j = 0; j < restrictingSols.Length; j++)
                        {
                            var restSol = restrictingSols[j];
                            var diff = this.SwapSolutionDistanceDifference(((MaximumBetweenessSolution)restSol).se, loop1, loop2);
                            var newDist = restSolDistances[j] + diff;
                            // A swap is rejected if it would make this solution identical to a
                            // restricting solution (distance 0) or push any distance above the
                            // current maximum.
                            if (newDist == 0 || newDist > max)
                            {
                                choosable = false;
                                break;
                            }
                            newSummed += newDist;
                            if (newDist > newMax)
                            {
                                newMax = newDist;
                            }
                        }

                        if (choosable)
                        {
                            // Only a Pareto-style gain is accepted: the sum drops while the
                            // maximum does not rise, or the maximum drops while the sum does not
                            // rise. Example: distances {3,1} (sum 4, max 3) becoming {2,2} (sum 4,
                            // max 2) is accepted.
                            if ((newSummed < summed && newMax <= max) || (newSummed <= summed && newMax < max))
                            {
                                hasChange = true;
                                summed = newSummed; max = newMax;
                                int t2;
                                t2 = p[loop1];
                                p[loop1] = p[loop2];
                                p[loop2] = t2;
                                // p was edited directly, so pString and se are rebuilt before the
                                // exact distances are recomputed.
                                this.RecalculateSolutionCode();
                                for (int j = 0; j < restrictingSols.Length; j++)
                                {
                                    var restSol = restrictingSols[j];
                                    var newDist = SolutionCodeDistance(restSol);
                                    restSolDistances[j] = newDist;
                                }
                                if (newMax <= maxDist)
                                {
                                    return true;
                                }
                                // After an accepted swap both scans restart from new random
                                // starts; the outer loop ends only when a whole scan accepts
                                // nothing.
                                break;
                            }
                        }

                        loop2 = (loop2 + 1) % this.p.Length;
                    } while (loop2 != start);

                    if (hasChange)
                    {
                        break;
                    }
                    loop1 = (loop1+1) % this.p.Length;
                } while (loop1 != start1);
            }
            return false;
        }

        /// <summary>
        /// Replaces p with the indices sorted by their coordinate in temPoint.X, smallest first;
        /// Array.Sort is not stable, so ties come out in no fixed order. se and pString are not
        /// updated here.
        /// </summary>
        public void DecodeFromTEMPoint(TEMPoint temPoint)
        {
            this.p = new int[temPoint.Dimension()];
            for (int i = 0; i < p.Length; i++)
            {
                p[i] = i;
            }

            Array.Sort(p, (i, j) => temPoint.X[i].CompareTo(temPoint.X[j]));
        }

        /// <summary>
        /// Writes keys that make DecodeFromTEMPoint reproduce p: entry p[i] gets i/dimension.
        /// Example: p=[2,0,1] with dimension 3 gives X[2]=0, X[0]=1/3, X[1]=2/3, which sorts back
        /// to [2,0,1].
        /// </summary>
        public void UpdateTEMPoint(TEMPoint temPoint)
        {
            for (int i = 0; i < temPoint.Dimension(); i++)
            {
                temPoint.X[p[i]] = i * 1.0 / temPoint.Dimension();
            }
        }

        public override string RawSolutionCode()
        {
            return this.pString;
        }

        public override void OverrideSolution()
        {
        }

        /// <summary>
        /// Maps each value, cast to int, to its index, so the values must be distinct integers
        /// below the length.
        /// </summary>
        private double[] InversePermutation(double[] permutation)
        {
            double[] inverse = new double[permutation.Length];

            for (int i = 0; i < permutation.Length; i++)
            {
                inverse[(int)permutation[i]] = i;
            }

            return inverse;
        }

        /// <summary>
        /// Computes the swap (Cayley) distance: over the cycles that map p1 onto p2, the sum of
        /// cycle length minus 1, which equals the fewest swaps turning one into the other. newCycle
        /// is indexed by value, and fixed points are marked visited up front. Example: for [0,1,2]
        /// against [1,0,2], value 2 is fixed and 0-&gt;1-&gt;0 is a cycle of length 2, so the
        /// distance is 1.
        /// </summary>
        public override double SolutionDoubleArrayDistance(double[] p1, double[] p2)
        {

            if (p1.Length != p2.Length)
            {
                throw new Exception("Permutations must be the same length");
            }

            var dist = 0;

            int permutationLength = p1.Length;

            bool[] newCycle = new bool[permutationLength];

            for (int i = 0; i < permutationLength; i++)
            {
                if (p1[i] == p2[i])
                {
                    newCycle[(int)p1[i]] = true;
                }
            }

            int first = 0;
            for (first = 0; first < newCycle.Length; first++)
            {
                if (!newCycle[(int)p1[first]])
                {
                    break;
                }
            }
            if (first >= newCycle.Length)
            {
                return 0;
            }
            int firstUnVisited = first;

            var inversePermutation = InversePermutation(p1);

            bool newChain;
            do
            {
                newChain = true;
                int len = 0;
                // From position first, take p2's value there and jump to where p1 holds that
                // value, marking values until one already visited is reached.
                int item = (int)p1[first];

                while (!newCycle[item])
                {
                    newCycle[item] = true;
                    len++;
                    item = (int)p2[first];
                    first = (int)inversePermutation[item];
                }
                dist += len - 1;

                // Looks onward for the next position whose p1 value is unvisited; if none is
                // found, newChain stays true and the loop ends.
                first = firstUnVisited + 1;
                for (; first < newCycle.Length; first++)
                {
                    if (!newCycle[(int)p1[first]])
                    {
                        newChain = false;
                        break;
                    }
                }
                firstUnVisited = first;
            } while (!newChain);
            return dist;
        }

        /// <summary>
        /// Both codes are parsed from pString rather than read from p, so the result reflects each
        /// solution as of its last RecalculateSolutionCode or CopyTo.
        /// </summary>
        public override double SolutionCodeDistance(TargetSolution solution)
        {
            var sol2 = (MaximumBetweenessSolution)solution;
            var a = this.SolutionCode().Split(',').Select((x) => double.Parse(x)).ToArray();
            var b = sol2.SolutionCode().Split(',').Select((x) => double.Parse(x)).ToArray();
            return this.SolutionDoubleArrayDistance(a, b);
        }

        /// <summary>
        /// A draw with i equal to i2 leaves p unchanged, so fewer than k effective swaps can occur;
        /// the result is evaluated before returning true.
        /// </summary>
        public bool Randomize(int k)
        {
            for (int j = 0; j < k; j++)
            {
                var i = RandomNumbers.NextInteger(p.Length);
                var i2 = RandomNumbers.NextInteger(p.Length);
                var temp = p[i];
                p[i] = p[i2];
                p[i2] = temp;
            }
            this.Evaluate();
            return true;
        }

        /// <summary>
        /// Applies k swaps to a copy, each chosen so that every predicted distance to the
        /// restricting solutions stays between 1 and k. Predictions use explicit inverses of the
        /// restricting solutions' p, and CheckDistances confirms each applied swap. The copy is
        /// written back and evaluated only if all k steps succeed; otherwise false is returned and
        /// this solution is left unchanged.
        /// </summary>
        public bool Randomize(int k, TargetSolution[] restrictingSolutions)
        {
            MaximumBetweenessSolution newMBSol = (MaximumBetweenessSolution)this.Copy();
            double[] distances = new double[restrictingSolutions.Length];
            double[] newDistances = new double[restrictingSolutions.Length];
            int[][] inverseSolutions = new int[restrictingSolutions.Length][];
            for (int i = 0; i < inverseSolutions.Length; i++)
            {
                int[] soli = ((MaximumBetweenessSolution)restrictingSolutions[i]).p;
                inverseSolutions[i] = new int[soli.Length];
                for(int j=0;j<soli.Length;j++)
                {
                    inverseSolutions[i][soli[j]] = j;
                }
            }
            var dim = newMBSol.p.Length;
            int start1 = -1; int start2 = -1;
            for (int si = 1; si <= k; si++)
            {
                for (int i = 0; i < restrictingSolutions.Length; i++)
                {
                    distances[i] = newMBSol.SolutionCodeDistance(restrictingSolutions[i]);
                }
                bool choosable = false;
                // The scan starts one past a random index and stops when it returns to it, so that
                // index is not tried as start1 in this step; start2 is scanned the same way from
                // start3.
                var start = RandomNumbers.NextInteger(dim);
                start1 = (start + 1) % dim;
                while (start1 != start)
                {
                    var start3 = RandomNumbers.NextInteger(dim);
                    start2 = (start3 + 1) % dim;
                    while (start2 != start3)
                    {
                        if (start1 == start2)
                        {
                            start2 = (start2 + 1) % dim;
                            continue;
                        }

                        for (int i = 0; i < distances.Length; i++)
                        { newDistances[i] = distances[i]; }
                        for (int i = 0; i < inverseSolutions.Length; i++)
                        {
                            var invSol = inverseSolutions[i];
                            var diff = newMBSol.SwapSolutionDistanceDifference(invSol, start1, start2);
                            newDistances[i] += diff;
                        }
                        var maxNewDists = newDistances.Max();
                        var minNewDists = newDistances.Min();
                        // Each swap moves each distance by exactly ±1; the bound k keeps every
                        // distance within the step budget, and the positive minimum avoids landing
                        // on a restricting solution.
                        if (maxNewDists <= k && minNewDists >0)
                        {
                            choosable = true;
                            break;
                        }
                        start2 = (start2 + 1) % dim;
                    }
                    if (choosable)
                    {
                        break;
                    }
                    start1 = (start1 + 1) % dim;
                }
                if (choosable)
                {
                    var k2 = newMBSol.p[start1];
                    newMBSol.p[start1] = newMBSol.p[start2];
                    newMBSol.p[start2] = k2;
                    newMBSol.RecalculateSolutionCode();
                    if (!CheckDistances(k, newMBSol, restrictingSolutions))
                    {
                        CheckDistances(k, newMBSol, restrictingSolutions);
                        throw new Exception("Inconsistent result of inversion.");
                    }

                    for (int i = 0; i < restrictingSolutions.Length; i++)
                    {
                        var restSol = restrictingSolutions[i];
                        var newDist = SolutionCodeDistance(restSol);
                        distances[i] = newDist;
                    }
                }
                else
                {
                    return false;
                }
            }
            newMBSol.CopyTo(this);
            this.Evaluate();
            return true;
        }

        /// <summary>
        /// Returns false as soon as any restricting solution is more than maxDist swaps from sol,
        /// and true otherwise, including when the array is empty.
        /// </summary>
        private bool CheckDistances(int maxDist, TargetSolution sol, TargetSolution[] restrictingSolutions)
        {
            foreach (var restrSol in restrictingSolutions)
            {
                if(restrSol.SolutionCodeDistance(sol) > maxDist)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
