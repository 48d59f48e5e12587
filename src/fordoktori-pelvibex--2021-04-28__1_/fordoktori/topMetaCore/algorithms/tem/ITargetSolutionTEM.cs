namespace topMetaCore.algorithms.tem
{
    /// <summary>
    /// Lets TEM move solutions through a continuous point of keys and back.
    /// </summary>
    public interface ITargetSolutionTEM
    {
        // Builds the solution from the point's keys
        void DecodeFromTEMPoint(TEMPoint temPoint);

        // Sets the point's keys so that they decode into this solution
        void UpdateTEMPoint(TEMPoint temPoint);
    }
}
