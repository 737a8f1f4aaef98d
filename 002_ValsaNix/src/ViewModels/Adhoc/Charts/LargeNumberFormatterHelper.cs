/*
 * Formats chart numbers as short strings with k, m, b or t suffixes. Each suffix covers a band of
 * three decimal orders of magnitude. A value is divided by its band's lower bound and printed with
 * one decimal or as a whole number.
 */
using System;
using System.Linq;

namespace ValsaNix.ViewModels.Adhoc.Charts
{
    public partial class LargeNumberFormatterHelper
    {
        Tuple<string, double, double>[] NumberSuffix
        {
            get
            {
                return MinMaxSuffix(new[] {String.Empty, "k", "m", "b", "t"});
            }
        }

        public string GetFormattedString(double value)
        {
            var absNum = Math.Abs(value);
            // Magnitudes below 1 take no suffix. For example, 0.25 prints as "0.3" and 0 as "0",
            // depending on the CompareIfUnequal check of the floor against the value.
            if (absNum < 1)
            {
                if (CompareIfUnequal(Math.Floor(value), value))
                {
                    return $"{value:0.0}";
                }
                
                return Convert.ToInt32(value).ToString();
            }

            // 1,234,567 falls in the m band (1e6 to 1e9), so num is 1.234567 and the result is
            // "1.2m".
            var range = NumberSuffix.FirstOrDefault(x => absNum < x.Item3 && absNum >= x.Item2);
            
            if (range == null || range.Equals(new ValueTuple<string, double, double>()))
            {
                // Magnitudes of 1e15 or more match no band and use t, so 2e15 prints as "2000t".
                range = NumberSuffix.Last();
            }

            if (range != null)
            {
                var num = value / range.Item2;
                // Quotients of 100 or more drop the decimal, so 250,000 prints as "250k".
                if (num < 100 && CompareIfUnequal(Math.Floor(num), num))
                {
                    return $"{num:0.0}{range.Item1}";
                }
                else
                {
                    return $"{num:0}{range.Item1}";
                }
            }

            return value.ToString();
        }
 
        Tuple<string,double,double>[] MinMaxSuffix(string[] suffix)
        {
            var result = new Tuple<string,double,double>[suffix.Length];

            for(int i =0; i< suffix.Length; i++)
            {
                // The suffix at index i gets the band [10^(3i), 10^(3i+3)). For example, "k"
                // covers 1,000 up to, but not including, 1,000,000.
                var min = Math.Pow(10, i * 3);
                var max = Math.Pow(10, (i + 1) * 3);
                result[i] = new Tuple<string, double, double>(suffix[i], min, max);

            }

            return result;
        }
    }
}
