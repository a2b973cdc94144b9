// Stand-in for Grasshopper: data trees (Grasshopper.Kernel.Data), kept as a list of branches.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
    public class GH_Structure<T> : IEnumerable<T> where T : IGH_Goo
    {
        /// <summary>
        /// Branches carry no paths here; Grasshopper's GH_Structure keys every branch by a GH_Path.
        /// </summary>
        public List<List<T>> Branches { get; } = new List<List<T>>();

        public int DataCount => Branches.Sum(b => b.Count);

        public void Append(T data)
        {
            if (Branches.Count == 0)
                Branches.Add(new List<T>());
            Branches[Branches.Count - 1].Add(data);
        }

        public void AppendRange(IEnumerable<T> data)
        {
            Branches.Add(new List<T>(data));
        }

        public void Clear() => Branches.Clear();

        public IEnumerable<T> AllData(bool skipNulls) => Branches.SelectMany(b => b).Where(x => !skipNulls || x != null);

        public IEnumerator<T> GetEnumerator() => AllData(false).GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
