/*
 * Builds a maximum betweenness problem from a file and runs one of three metaheuristics chosen by
 * the first command-line argument. Each branch parses its own positional arguments and seeds the
 * shared RandomNumbers generator before any random solution is made. It then builds the problem
 * with the chosen local search type and an initial solution or population. The tvns and tem
 * branches share the final optimize, file output and console printing steps, while popvns returns
 * right after optimizing.
 */
using System;
using System.Linq;
using topMetaCore;
using System.IO;
using topMetaCore.algorithms.tvns;
using topMetaCore.algorithms.tem;
using topMetaCore.algorithms;
using tvnsApp.algorithms.popvns;

namespace maximumBetweenessApp
{
    /// <summary>
    /// Enum.Parse is case-sensitive, so the local search argument has to match these names with the
    /// same capitalization.
    /// </summary>
    enum LSType {BestImprovement, FirstImprovement };
    class Program
    {
        static void Main(string[] args)
        {
            // Only the algorithm name is checked here; each branch reads its own argument
            // positions afterwards.
            if (args.Length < 1)
            {
                throw new Exception("Incorrect usage, algorithm type is missing [tvns/tem/tsa/popvns]");
            }

            string algorithm = args[0];
            if (algorithm == "popvns")
            {
                // Arguments are read by fixed index and not in listing order (dMax from 2, mMax
                // from 3, subpopulation size from 4, time from 6, mdMax from 7), so at least 11
                // are needed or indexing throws.
                int numOfPopulations = Convert.ToInt32(args[1]);
                int subpopulationSize = Convert.ToInt32(args[4]);
                int dMax = Convert.ToInt32(args[2]);
                int mMax = Convert.ToInt32(args[3]);
                string _lsType = args[5];
                int mdMax = Convert.ToInt32(args[7]);
                int timeMax = Convert.ToInt32(args[6]);
                int randomSeed = Convert.ToInt32(args[8]);
                bool properLongMeasurement = Convert.ToBoolean(args[9]);
                var path = args[10];

                var lsType = (LSType)Enum.Parse((typeof(LSType)), _lsType);
                // Seeding happens before RandomInit, so runs with the same seed start from the
                // same random solutions.
                RandomNumbers.Create(randomSeed);

                var problem = new MaximumBetweenessProblem(path, lsType);
                var zero = new MaximumBetweenessSolution(problem);
                var subPops = new MaximumBetweenessSolution[subpopulationSize];
                // One solution is re-randomized in place and copied each time, so every
                // subpopulation member has its own arrays.
                for (int i = 0; i < subpopulationSize; i++)
                {
                    zero.RandomInit();
                    subPops[i] = (MaximumBetweenessSolution)zero.Copy();
                }
                var popvns = new PopVNS<MaximumBetweenessSolution>(numOfPopulations, dMax, mMax, timeMax, mdMax, properLongMeasurement, subPops, problem, String.Join(" ", args));
                popvns.Optimize();
                return;
            }

            TSensitiveMetaheuristic tsenstive = null;
            if (algorithm == "tvns")
            {
                // Requires the algorithm name plus the ten parameters in the usage text, in that
                // order, with the path before lsType.
                if (args.Length != 11)
                {
                    throw new Exception("Incorrect usage: *.exe tvns [minimization] [maxLocalOptima] [maxEvaluation] [maxTime] [kMax] [mMax] [mdMax] [randomSeed] [path] [lsType]");
                }

                bool minimization = Convert.ToBoolean(args[1]);
            int maxLocalOptima = Convert.ToInt32(args[2]);
                int maxEvaluation = Convert.ToInt32(args[3]);
                int maxTime = Convert.ToInt32(args[4]);
                double kMax = Convert.ToDouble(args[5]);
                int mMax = Convert.ToInt32(args[6]);
                int mdMax = Convert.ToInt32(args[7]);
                int randomSeed = Convert.ToInt32(args[8]);
                var path = args[9];
                string _lsType = args[10];

                LSType lsType = (LSType)Enum.Parse((typeof(LSType)), _lsType);
                RandomNumbers.Create(randomSeed);
                var problem = new MaximumBetweenessProblem(path, lsType);
                var maxBet = new MaximumBetweenessSolution(problem);

                maxBet.RandomInit();

                // The random initial solution and the problem go to TVNS, and tsenstive is then
                // run by the code shared after the branches.
                tsenstive = new TVNS<MaximumBetweenessSolution>(
                    minimization, maxEvaluation, maxTime, kMax, mMax, mdMax, randomSeed, maxLocalOptima, maxBet, problem);
            } else if(algorithm == "tem")
            {
                // Requires the name plus nine parameters; populationSize sets the number of TEM
                // points created below.
                if (args.Length != 10)
                {
                    throw new Exception("Incorrect usage: *.exe tem [minimization] [populationSize] [maxEvaluation] [maxTime] [dMax] [mMax] [randomSeed] [path] [lsType]");
                }

                bool minimization = Convert.ToBoolean(args[1]);
                int populationSize = Convert.ToInt32(args[2]);
                int maxEvaluation = Convert.ToInt32(args[3]);
                int maxTime = Convert.ToInt32(args[4]);
                int dMax = Convert.ToInt32(args[5]);
                int mMax = Convert.ToInt32(args[6]);
                int randomSeed = Convert.ToInt32(args[7]);
                var path = args[8];
                string _lsType = args[9];

                LSType lsType = (LSType)Enum.Parse((typeof(LSType)), _lsType);
                RandomNumbers.Create(randomSeed);
                var problem = new MaximumBetweenessProblem(path, lsType);
                var maxBet = new MaximumBetweenessSolution(problem);
                maxBet.RandomInit();

                TEMPoint[] temPoints = new TEMPoint[populationSize];

                // Each coordinate falls in [0, 0.5) or [0.5, 1) with probability one half and is
                // uniform within that half, so overall it is uniform on [0, 1); sorting such keys
                // in DecodeFromTEMPoint turns them into an ordering.
                for (int i = 0; i < populationSize; i++)
                {
                    double[] tempP = new double[problem.Dimension()];
                    for (int j = 0; j < tempP.Length; j++)
                    {
                        if (RandomNumbers.NextDouble() < 0.5)
                        {
                            tempP[j] = RandomNumbers.NextDouble() * 0.5;
                        }
                        else
                        {
                            tempP[j] = RandomNumbers.NextDouble() * 0.5 + 0.5;
                        }
                    }
                    temPoints[i] = new TEMPoint(tempP);
                }

                tsenstive = new TEM<MaximumBetweenessSolution>(
                    minimization, maxEvaluation, maxTime, dMax, mMax, populationSize, 
                    randomSeed, maxBet, temPoints, problem);
            } else
            {
                throw new Exception("Unrecognized algorithm " + algorithm);
            }

            // Runs the chosen search, writes results through PrintToFile and prints the
            // metaheuristic's string form to the console.
            tsenstive.Optimize();
            tsenstive.PrintToFile();
            Console.WriteLine(tsenstive);
        }
    }
}
