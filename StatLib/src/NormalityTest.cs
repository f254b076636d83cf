/*
 * Checks a sample against the 68–95–99 rule: it counts the share of values lying strictly within
 * one, two and three standard deviations of the mean.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StatLib
{
    public static class NormalityTest
    {
        
        private const double P1 = 0.68;
        private const double P2 = 0.95;
        private const double P3 = 0.99;
        public static bool Check(List<double> input)
        {
            double mean = input.Average();
            double denominator = input.Sum(q => (q - mean) * (q - mean));
            denominator /= input.Count;
            // This is the population standard deviation, which divides by n, unlike the n - 1 used
            // in GrubbsTest.
            denominator = Math.Sqrt(denominator);
            int sum1 = 0, sum2 = 0, sum3 = 0;
            foreach (double q in input)
            {
                if (q < mean + denominator && q > mean - denominator)
                    sum1++;
                if (q < mean + 2 * denominator && q > mean - 2 * denominator)
                    sum2++;
                if (q < mean + 3 * denominator && q > mean - 3 * denominator)
                    sum3++;
            }

            // All three shares must reach their thresholds; for example, 99 values with 67 of them
            // within one deviation give about 0.677, which is below 0.68 and returns false.
            if (((double)sum1 / input.Count >= P1) && ((double)sum2 / input.Count >= P2) && ((double)sum3 / input.Count >= P3))
                return true;
            else return false;
        }
    }
}
