namespace topMetaCore
{
    // A solution of a target problem, as the metaheuristics see it
    public abstract class TargetSolution
    {
        /// <summary>
        /// This count is static and never reset, so a run measures its own share as a difference.
        /// </summary>
        private static long evaluations;   // Every evaluation of every solution, the local searches included

        protected bool feasible;
        protected double? fitnessValue;
        protected double? objectiveValue;

        public static long Evaluations
        {
            get => evaluations;
        }

        public double FitnessValue
        {
            // Throws until a fitness has been set by FitnessFunction or copied in by CopyTo.
            get => fitnessValue.Value;
        }

        // Calculates the fitness and the solution code of the current representation
        public void Evaluate()
        {
            // Only Evaluate counts; a direct FitnessFunction call is not counted.
            evaluations++;
            FitnessFunction();
            RecalculateSolutionCode();
        }

        /// <summary>
        /// Copies only the base fields, so a derived solution's override must copy its own
        /// representation as well.
        /// </summary>
        public virtual void CopyTo(TargetSolution destination)
        {
            destination.feasible = this.feasible;
            destination.fitnessValue = this.fitnessValue;
            destination.objectiveValue = this.objectiveValue;
        }

        public abstract TargetSolution Copy();
        public abstract void LocalSearch();
        public abstract double FitnessFunction();
        public abstract void RandomInit();
        public abstract void RecalculateSolutionCode();
        public abstract string SolutionCode();
        public abstract string RawSolutionCode();
        public abstract double[] SolutionDoubleArray();
        public abstract double DistanceNormalizer();
        public abstract void OverrideSolution();
        public abstract double SolutionDoubleArrayDistance(double[] p1, double[] p2);
        public abstract double SolutionCodeDistance(TargetSolution solution);
    }
}
