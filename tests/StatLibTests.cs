using StatLib;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace Tests
{
    public class StatLibTests
    {
        // Normal by the 68/95/99 rule: mean 20, population deviation sqrt(1.4) = 1.18, eight of ten
        // within one deviation and all within two. Its largest Grubbs statistic, 2 / 1.25 = 1.60,
        // is far below any critical value for ten values.
        private static readonly double[] Normal = { 18, 19, 19, 19, 20, 20, 21, 21, 21, 22 };

        private static List<double> With(params double[] extra)
        {
            return Normal.Concat(extra).ToList();
        }

        [Fact]
        public void RepeatedTestFindsTheOutlierAndStopsAtANormalRest()
        {
            // 60 among the ten: mean 260 / 11, deviation sqrt(1468.5 / 10) = 12.12, so
            // G = (60 - 23.64) / 12.12 = 3.001, near the largest possible 10 / sqrt(11) = 3.015.
            List<double> input = new List<double> { 20, 19, 22, 21, 19, 60, 18, 21, 20, 19, 21 };

            List<GrubbsTest.TestResult> results = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, false, true);

            Assert.Equal(2, results.Count);
            Assert.True(results[0].Found);
            Assert.True(results[0].Normal);
            Assert.Equal(60, results[0].Value);
            Assert.Equal(5, results[0].Index);
            Assert.True(results[0].Max);
            Assert.Equal(3.001, results[0].G, 3);
            // The usual Grubbs table's critical value for 11 values at 0.05, double-sided.
            Assert.Equal(2.355, results[0].Critical, 3);
            Assert.False(results[1].Found);
            Assert.True(results[1].Normal);
        }

        [Fact]
        public void NormalityFollowsThe689599Rule()
        {
            Assert.True(NormalityTest.Check(Normal.ToList()));
            // Mean 11, deviation 0.82: only the three 11s lie within one deviation.
            Assert.False(NormalityTest.Check(new List<double> { 10, 10, 10, 11, 11, 11, 12, 12, 12 }));
        }

        [Fact]
        public void EachDirectionLooksOnlyAtItsOwnEnd()
        {
            // -20 mirrors 60 about 20: G at the low end is 3.001, at the high end 0.47.
            List<double> input = With(-20);

            GrubbsTest.TestResult min = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.Min, true, false).Single();
            GrubbsTest.TestResult max = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.Max, true, false).Single();
            GrubbsTest.TestResult both = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, true, false).Single();

            Assert.True(min.Found);
            Assert.Equal(-20, min.Value);
            Assert.Equal(10, min.Index);
            Assert.False(min.Max);
            Assert.False(max.Found);
            Assert.True(both.Found);
            Assert.Equal(-20, both.Value);
            Assert.False(both.Max);
        }

        [Fact]
        public void OnePassStopsAfterTheFirstOutlierWhileRepeatedPassesGoOn()
        {
            // With 60 and 100: mean 30, deviation sqrt(6814 / 11) = 24.89, G of 100 is 2.81 of a
            // largest possible 3.18; without 100, 60 stands out as above.
            List<double> input = With(60, 100);

            List<GrubbsTest.TestResult> single = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, true, false);
            List<GrubbsTest.TestResult> repeated = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, false, false);

            Assert.Equal(100, single.Single().Value);
            Assert.Equal(new[] { true, true, false }, repeated.Select(q => q.Found));
            Assert.Equal(new double[] { 100, 60 }, repeated.Take(2).Select(q => q.Value));
            Assert.Equal(new[] { 11, 10 }, repeated.Take(2).Select(q => q.Index));
        }

        [Fact]
        public void AFailedNormalityCheckLeavesOneNotNormalResult()
        {
            // 100 is found (G = 80.1 / 28.16 = 2.84), and the rest fails the rule as above.
            List<double> input = new List<double> { 10, 11, 12, 11, 10, 12, 11, 10, 12, 100 };

            GrubbsTest.TestResult result = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, false, true).Single();

            Assert.False(result.Found);
            Assert.False(result.Normal);
        }

        [Fact]
        public void RepeatedOutliersAreReportedAtEachOfTheirIndexes()
        {
            // 1 to 7 four times each, with 1000 at indexes 3 and 17: mean 70.4, deviation 252.7,
            // G = 3.68 of a largest possible 5.29; then the other 1000 alone, far out; then 1 to 7,
            // G = 3 / 2.04 = 1.47.
            List<double> input = Enumerable.Range(0, 28).Select(q => (double)(q % 7 + 1)).ToList();
            input.Insert(3, 1000);
            input.Insert(17, 1000);

            List<GrubbsTest.TestResult> results = GrubbsTest.Test(input, 0.05, GrubbsTest.Direction.DoubleSided, false, false);

            Assert.Equal(new[] { true, true, false }, results.Select(q => q.Found));
            Assert.Equal(new double[] { 1000, 1000 }, results.Take(2).Select(q => q.Value));
            Assert.Equal(new[] { 3, 17 }, results.Take(2).Select(q => q.Index));
        }
    }
}
