using System.Collections.Generic;
using System.Linq;

namespace TALBEZA
{
    public static class TrendRemover
    {
        /// <summary>
        /// Subtracts the least-squares line through the samples (x = sample index), so a linear
        /// drift is removed and the result is centred on zero; {1, 2, 3} gives {0, 0, 0}. An empty
        /// list gives an empty list.
        /// </summary>
        public static List<double> RemoveTrend(List<double> data)
        {
            double meanX = (data.Count - 1) / 2.0;
            double meanY = data.Count > 0 ? data.Average() : 0;
            double sxy = 0;
            double sxx = 0;
            for (int i = 0; i < data.Count; i++)
            {
                sxy += (i - meanX) * (data[i] - meanY);
                sxx += (i - meanX) * (i - meanX);
            }
            // A single sample has no slope.
            double slope = sxx > 0 ? sxy / sxx : 0;
            return data.Select((y, i) => y - (meanY + slope * (i - meanX))).ToList();
        }
    }
}
