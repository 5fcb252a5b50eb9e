namespace CyveZo.Fuse2.JALLERIX.ViewModels
{
    using System;
    using System.Collections;
    using System.Linq;

    /// <summary>
    /// Sorts component rows by dotted version, with direction applied by multiplying the result by
    /// 1 or -1.
    /// </summary>
    internal class VersionComparer : IComparer
    {
        private int _Direction;

        public VersionComparer(bool isAscendingOrder)
        {
            this._Direction = isAscendingOrder ? 1 : -1;
        }

        private int CompareVersions(AboutComponentViewModel vmx, AboutComponentViewModel vmy)
        {
            if (vmx == null)
            {
                // A null is ordered before a value, but a non-null x against a null y also returns
                // -1, so this null ordering is not symmetric.
                return vmy == null ? 0 : -1;
            }

            if (vmy == null)
            {
                return -1;
            }

            // Versions are compared part by part as integers, so "5.10" sorts after "5.9", unlike
            // a string comparison.
            var partsX = vmx.Version.Split('.');
            var partsY = vmy.Version.Split('.');

            // version numbers can be differing length (e.g. '5.1.2.3' vs '5.1.2'). The longer wins.
            int lengthDifference = partsX.Length - partsY.Length;

            // Compare common parts part by part...
            for (int i = 0, count = Math.Min(partsX.Length, partsY.Length); i < count; i++)
            {
                int partX, partY;

                if (!int.TryParse(partsX[i], out partX))
                {
                    // A non-numeric part counts as 0, so "1.x" equals "1.0".
                    partX = 0;
                }

                if (!int.TryParse(partsY[i], out partY))
                {
                    partY = 0;
                }

                // A part above int range fails TryParse and becomes 0, so the subtraction stays
                // within range.
                int difference = partX - partY;
                if (difference != 0)
                {
                    return difference; // Done
                }
            }

            // else: if the prefix of the longer matches the whole shorter table, then the longer is greater
            return lengthDifference; // if 0 then the versions are completely equal
        }

        public int Compare(object x, object y)
        {
            // Objects that are not component rows become null and sort with the null rules above.
            return this.CompareVersions(x as AboutComponentViewModel, y as AboutComponentViewModel) * this._Direction;
        }
    }
}
