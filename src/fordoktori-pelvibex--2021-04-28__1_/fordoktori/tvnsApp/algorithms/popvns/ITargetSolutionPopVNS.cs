using topMetaCore;

namespace tvnsApp.algorithms.popvns
{
    /// <summary>
    /// The operations PopVNS needs, each bounded by the distance to restricting solutions.
    /// </summary>
    public interface ITargetSolutionPopVNS
    {
        // Moves the solution to a different one at most k changes from each restricting solution
        bool Randomize(int k, TargetSolution[] restrictingSolutions);

        // True when the solution lies, or is brought, within maxDist of each restricting solution
        bool ModifyToResrictingSolutions(TargetSolution[] restrictingSols, double maxDist);
    }
}
