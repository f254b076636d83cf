// Stand-in for the Chart control of System.Windows.Forms.DataVisualization, which Mono cannot
// answer here: only Chart.DataManipulator.Statistics.InverseTDistribution, the one member that
// StatLib calls. The work is handed on to MathNet.Numerics.
using MathNet.Numerics.Distributions;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class Chart
    {
        public DataManipulator DataManipulator { get; } = new DataManipulator();
    }

    public class DataManipulator
    {
        public StatisticFormula Statistics { get; } = new StatisticFormula();
    }

    public class StatisticFormula
    {
        /// <summary>
        /// Two-tailed inverse of Student's t distribution: the t whose two tails together hold
        /// the given probability.
        /// </summary>
        public double InverseTDistribution(double probability, int degreeOfFreedom)
        {
            return StudentT.InvCDF(0, 1, degreeOfFreedom, 1 - probability / 2);
        }
    }
}
