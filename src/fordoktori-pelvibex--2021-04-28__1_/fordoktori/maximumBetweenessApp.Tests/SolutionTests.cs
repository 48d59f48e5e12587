/*
 * Writes a five-item instance with three triples to a temporary file and checks the problem's
 * parsing, the fitness, the distance between orders, the round trip through TEM keys and PopVNS's
 * restricted moves. Order turns a position list into keys, decodes them and evaluates, so the
 * tests work with known orders. RandomNumbers is seeded in the constructor, so the random tests
 * repeat the same draws.
 */
using System.IO;
using topMetaCore;
using topMetaCore.algorithms.tem;
using Xunit;

namespace maximumBetweenessApp.Tests
{
    // The rules of the problem and the solution that the jobs rest on
    public class SolutionTests
    {
        /// <summary>
        /// Rebuilt for each test, because xUnit runs the constructor again for every test.
        /// </summary>
        private readonly MaximumBetweenessProblem problem;

        public SolutionTests()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "5\n3\n1 2 3\n\n3 1 2\n5 4 1\n");
            problem = new MaximumBetweenessProblem(path, LSType.FirstImprovement);
            RandomNumbers.Create(1);
        }

        // The solution whose item i stands at position p[i]
        private MaximumBetweenessSolution Order(params int[] p)
        {
            // Worked example: Order(1, 0, 3, 4, 2) sets keys[1]=0, keys[0]=1, keys[3]=2, keys[4]=3
            // and keys[2]=4, giving keys {1, 0, 4, 2, 3}.
            var keys = new double[p.Length];
            for (int i = 0; i < p.Length; i++)
            {
                keys[p[i]] = i;
            }
            var solution = new MaximumBetweenessSolution(problem);
            solution.DecodeFromTEMPoint(new TEMPoint(keys));
            // Evaluate fills in the fitness and the solution code that the assertions read.
            solution.Evaluate();
            return solution;
        }

        [Fact]
        public void LoadFromFileNumbersItemsFromOneAndSkipsBlankLines()
        {
            Assert.Equal(5, problem.N);
            Assert.Equal(3, problem.NT);
            Assert.Equal(new[] { 4, 3, 0 }, new[] { problem.TR(2, 0), problem.TR(2, 1), problem.TR(2, 2) });
            Assert.Equal(new[] { 0, 1, 2 }, problem.UT[0]);
        }

        [Fact]
        public void FitnessCountsTheTriplesWhoseMiddleItemLiesBetween()
        {
            // In the order 0..4, the triples (0,1,2) and (4,3,0) have their middle item between
            // the other two, and (2,0,1) does not, so the fitness is 2.
            Assert.Equal(2, Order(0, 1, 2, 3, 4).FitnessValue);
            Assert.Equal(1, Order(1, 0, 3, 4, 2).FitnessValue);
        }

        [Fact]
        public void SolutionCodeDistanceCountsTheSwapsBetweenTwoOrders()
        {
            var identity = Order(0, 1, 2, 3, 4);

            Assert.Equal(0, identity.SolutionCodeDistance(Order(0, 1, 2, 3, 4)));
            Assert.Equal(3, identity.SolutionCodeDistance(Order(1, 0, 3, 4, 2)));
        }

        [Fact]
        public void TemPointRoundTripKeepsTheOrder()
        {
            var solution = new MaximumBetweenessSolution(problem);
            solution.RandomInit();
            // The point gets only its size here; UpdateTEMPoint must set keys that decode back to
            // the same solution code.
            var point = new TEMPoint(new double[problem.N]);

            solution.UpdateTEMPoint(point);
            var decoded = new MaximumBetweenessSolution(problem);
            decoded.DecodeFromTEMPoint(point);
            decoded.Evaluate();

            Assert.Equal(solution.SolutionCode(), decoded.SolutionCode());
        }

        [Fact]
        public void RandomizeWithARestrictingSolutionStaysWithinKSwapsOfItDiffersAndIsEvaluated()
        {
            var x = new MaximumBetweenessSolution(problem);
            x.RandomInit();
            for (int k = 1; k <= 4; k++)
            {
                for (int t = 0; t < 50; t++)
                {
                    // Each try shakes a fresh copy of x, so the 50 tries for each k from 1 to 4
                    // are independent draws.
                    var y = (MaximumBetweenessSolution)x.Copy();

                    Assert.True(y.Randomize(k, new TargetSolution[] { x }));
                    // The lower bound 1 requires the shaken order to differ from x.
                    Assert.InRange(y.SolutionCodeDistance(x), 1, k);
                    var fitness = y.FitnessValue;
                    // The fitness is read before FitnessFunction recomputes it, so equality shows
                    // that Randomize left the solution evaluated.
                    Assert.Equal(y.FitnessFunction(), fitness);
                }
            }
        }

        [Fact]
        public void ModifyToResrictingSolutionsBringsTheSolutionWithinMaxDist()
        {
            var x = Order(0, 1, 2, 3, 4);
            var y = Order(1, 2, 3, 4, 0);

            // The call must succeed and leave y exactly one unit of distance from x.
            Assert.True(y.ModifyToResrictingSolutions(new TargetSolution[] { x }, 1));
            Assert.Equal(1, y.SolutionCodeDistance(x));
        }
    }
}
