/*
 * Runs Grubbs' outlier test on a list of numbers, optionally repeating it, and can then check
 * whether the values that remain look normal. Test sorts a copy of the input and passes it to
 * SingleTest together with an unsorted copy. After each detection it removes the reported value
 * from the sorted copy and marks its slot in the unsorted copy with NaN. Critical t values come
 * from the charting library's statistics helper and are cached in a static dictionary that all
 * calls share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms.DataVisualization.Charting;

namespace StatLib
{
    public static class GrubbsTest
    {
        /// <summary>
        /// The chart is used only to reach DataManipulator.Statistics for the inverse t
        /// distribution.
        /// </summary>
        private static Chart chart = new Chart();
        /// <summary>
        /// The cache key is the probability passed to InverseTDistribution and the degrees of
        /// freedom.
        /// </summary>
        private static Dictionary<Tuple<double, int>, double> t = new Dictionary<Tuple<double, int>, double>();
        /// <summary>
        /// Computes a t value once for each probability and degrees-of-freedom pair and returns the
        /// stored value on later calls.
        /// </summary>
        private static double get_T(Tuple<double, int> alpha_n)
        {
            if (!t.ContainsKey(alpha_n))
                t.Add(alpha_n, chart.DataManipulator.Statistics.InverseTDistribution(alpha_n.Item1, alpha_n.Item2));
            return t[alpha_n];
        }

        public enum Direction
        {
            Min,
            Max,
            DoubleSided
        }

        /// <summary>
        /// When Found is false and Normal is true, no outlier passed the test; Normal is false only
        /// in the single result that Test returns after a failed normality check.
        /// </summary>
        public struct TestResult
        {
            public bool Found;  // Какое-то найденное значение?
            public bool Normal; // Нормальность выборки
            public double Value;// Найденное значение выборки (выброс)
            public int Index;   // Индекс найденного значения в выборке
            public bool Max;    // True => найденное значение является максимумом
            public double G;
            public double Critical;     // Найденное критическое значение

            public TestResult(bool found, bool normal, double value = 0, int index = 0, bool max = false, double g = 0, double critical = 0)
            {
                Found = found;
                Normal = normal;
                Value = value;
                Index = index;
                Max = max;
                G = g;
                Critical = critical;
            }
        }
        /// <summary>
        /// Одиночный тест
        /// </summary>
        public static TestResult SingleTest(List<double> input, List<double> original, double alpha, Direction direction)
        {
            // The input must be sorted ascending, because input[0] is reported as the minimum and
            // the last element as the maximum. The spread is the sample standard deviation, which
            // divides by n - 1.
            double max = input.Max(), min = input.Min();
            double mean = input.Average();
            double denominator = input.Sum(q => (q - mean) * (q - mean));
            denominator /= input.Count - 1;
            denominator = Math.Sqrt(denominator);

            double Gmax = (max - mean) / denominator;
            double Gmin = (mean - min) / denominator;

            // Splits the significance level across both tails and all n observations, doubled for
            // InverseTDistribution, which takes a two-tailed probability; alpha 0.05, double-sided,
            // n 10 gives 0.1 / 2 / 10 = 0.005, the t value with 0.0025 in the upper tail.
            alpha *= 2;
            if (direction == Direction.DoubleSided) alpha /= 2;
            alpha /= input.Count;
            // The t value uses n - 2 degrees of freedom and is squared for the critical-value
            // formula.
            double t1 = get_T(Tuple.Create(alpha, input.Count - 2));
            t1 = t1 * t1;

            // Computes the critical value as (n - 1) / sqrt(n) * sqrt(t² / (n - 2 + t²)); for
            // example, n = 10 and t² = 16 give 9 / 3.162 * sqrt(16 / 24) ≈ 2.324.
            double t2 = input.Count - 2 + t1;
            t2 = t1 / t2;
            t2 = Math.Sqrt(t2);
            t2 = t2 * (input.Count - 1);
            t2 = t2 / Math.Sqrt(input.Count);

            switch (direction)
            {
                case Direction.Min:
                    if (Gmin > t2)                // Если значение проходит проверку
                    {
                        // The index comes from IndexOf on the unsorted copy, which finds the first
                        // slot with this value that has not already been replaced by NaN.
                        return new TestResult(true, true, input[0], original.IndexOf(input[0]), false, Gmin, t2);   // Его можно вернуть как результат
                    }
                    return new TestResult(false, true);
                case Direction.Max:
                    if (Gmax > t2)
                    {
                        return new TestResult(true, true, input[input.Count - 1], original.IndexOf(input[input.Count - 1]), true, Gmax, t2);
                    }
                    return new TestResult(false, true);
                case Direction.DoubleSided:
                default:
                    // When both ends exceed the critical value, the end with the larger G is
                    // reported.
                    if (Gmax > t2)
                    {
                        if (Gmin > Gmax)
                        {
                            return new TestResult(true, true, input[0], original.IndexOf(input[0]), false, Gmin, t2);
                        }
                        else
                        {
                            return new TestResult(true, true, input[input.Count - 1], original.IndexOf(input[input.Count - 1]), true, Gmax, t2);
                        }
                    }
                    else
                    {
                        if (Gmin > t2)
                        {
                            return new TestResult(true, true, input[0], original.IndexOf(input[0]), false, Gmin, t2);
                        }
                        return new TestResult(false, true);
                    }
            }
        }

        /// <summary>
        /// Множественный тест с проверкой нормальности результирующей выборки
        /// </summary>
        public static List<TestResult> Test(List<double> input, double alpha, Direction direction, bool single, bool checkNormality)
        {
            // Both copies leave the caller's list unchanged; only the sorted copy shrinks as
            // outliers are removed.
            List<double> sorted = new List<double>(input);
            List<double> original = new List<double>(input);

            sorted.Sort();
            TestResult test;
            List<TestResult> results = new List<TestResult>();
            // Every pass adds its result, so unless single is set the list ends with one not-found
            // entry after the detected outliers.
            do
            {
                test = SingleTest(sorted, original, alpha, direction);
                results.Add(test);
                if (test.Found)
                {
                    sorted.Remove(test.Value);
                    // Marking the reported slot with NaN makes later IndexOf calls skip it for
                    // repeated values.
                    original[test.Index] = double.NaN;
                }
            }
            while (!single && test.Found);

            // The normality check runs on the values left after outlier removal; if it fails, the
            // detections are discarded and replaced by one result with Normal set to false.
            if (checkNormality && !NormalityTest.Check(sorted))
            {
                return new List<TestResult>()
                {
                    new TestResult(false, false)
                };
            }
            return results;
        }
    }
}
