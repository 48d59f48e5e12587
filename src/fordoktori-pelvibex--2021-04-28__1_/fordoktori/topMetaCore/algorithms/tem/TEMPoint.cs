namespace topMetaCore.algorithms.tem
{
    // A point of the electromagnetism-like mechanism: one key in [0, 1] for each dimension
    public class TEMPoint
    {
        public TEMPoint(double[] x)
        {
            // The array itself is kept, and Move and UpdateTEMPoint change it in place.
            this.X = x;
        }

        public double[] X { get; }

        public int Dimension()
        {
            return X.Length;
        }
    }
}
