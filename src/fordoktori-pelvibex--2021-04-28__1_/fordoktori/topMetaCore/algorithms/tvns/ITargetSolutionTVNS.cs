namespace topMetaCore.algorithms.tvns
{
    /// <summary>
    /// The shaking step TVNS applies between local searches.
    /// </summary>
    public interface ITargetSolutionTVNS
    {
        // Shakes the solution with k random changes and evaluates it
        bool Randomize(int k);
    }
}
