using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using topMetaCore;

namespace maximumBetweenessApp
{
    /// <summary>
    /// Holds n items and nt triples; a triple (a, b, c) counts as satisfied when b sits strictly
    /// between a and c in the order.
    /// </summary>
    class MaximumBetweenessProblem : TargetProblem
    {
        
        private int n, nt;
        private int[][] tr;
        private List<int>[] ut;
        private readonly LSType lsType;

        public MaximumBetweenessProblem(string inputFile, LSType lsType) : base(inputFile)
        {
            LoadFromFile();
            this.lsType = lsType;
        }

        public LSType LSType 
        {
            get => lsType;
        }

        public int N { get => n;  }               // The number of objects
        public int NT { get => nt;  }             // The number of requirements
        public int TR( int i, int j) { return tr[i][j]; }   // The items of the requirement triples
        /// <summary>
        /// UT[i] lists the indices of the triples that contain item i; a triple naming the same
        /// item twice appears twice in that list.
        /// </summary>
        public List<int>[] UT { get => ut; }
        
        // Reads the item count, the triple count and the triples of a betweenness problem
        protected override void LoadFromFile()
        {
            int row = 0;
            string []r = File.ReadAllLines(this.path);

            string[] st = r[row++].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            n = Convert.ToInt32(st[0].Trim());

            st = r[row++].Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            nt = Convert.ToInt32(st[0].Trim());

            ut = new List<int>[n];
            tr = new int[nt][];

            for (int i = 0; i < n; i++)
            {
                ut[i] = new List<int>();
            }

            for (int t = 0; t < nt;)
            {
                string str = r[row];

                // Blank lines between triples are skipped and do not count toward nt; running out
                // of lines before nt triples throws.
                if (str.Trim() == "")
                {
                    ++row;
                    continue;
                }

                tr[t] = new int[3];
                st = str.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);

                int I, j, k;
                I = Convert.ToInt32(st[0].Trim());
                j = Convert.ToInt32(st[1].Trim());
                k = Convert.ToInt32(st[2].Trim());
                // Shift to 0-based; an item outside 1..n makes the ut lookup below throw.
                I--; j--; k--;
                tr[t][0] = I;
                tr[t][1] = j;
                tr[t][2] = k;

                ut[I].Add(t);
                ut[j].Add(t);
                ut[k].Add(t);

                t++;
                row++;
            }
        }

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine(base.ToString());
            sb.AppendLine("Vertex count: " + n);
            sb.Append("Triples count: " + nt);
            return sb.ToString();
        }

        public override int Dimension()
        {
            return this.n;
        }
    }
}
