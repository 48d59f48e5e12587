namespace topMetaCore
{
    // A problem read from an input file; the derived constructor loads it
    public abstract class TargetProblem
    {
        protected string path;

        /// <summary>
        /// Only the path is kept here; nothing is read until LoadFromFile runs.
        /// </summary>
        public TargetProblem(string inputFile)
        {
            this.path = inputFile;
        }

        public string InputFile
        {
            get => path;
        }

        protected abstract void LoadFromFile();

        public abstract int Dimension();

        public override string ToString()
        {
            // Results print this line directly after the line of parameters.
            return "Input file: " + this.path;
        }
    }
}
