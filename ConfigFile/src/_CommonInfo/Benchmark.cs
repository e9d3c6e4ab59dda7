using System;
using System.Diagnostics;

namespace _CommonInfo
{
    /// <summary>
    /// Estimates how much slower this machine is than a reference machine (factor 1.0; larger is slower).
    /// </summary>
    public class Benchmark
    {
        private const double ReferenceMilliseconds = 20.0;   // the workload's time on the reference machine
        private readonly double estimate;                      // the estimate from the processor's clock

        public Benchmark(double estimate)
        {
            this.estimate = estimate;
        }

        // The mean of the clock estimate and a timed workload.
        public double GetPowerFactor()
        {
            Stopwatch watch = Stopwatch.StartNew();
            double sum = 0;
            for (int i = 1; i <= 2000000; i++)
                sum += Math.Sqrt(i);
            watch.Stop();
            double measured = Math.Max(watch.Elapsed.TotalMilliseconds, 0.1) / ReferenceMilliseconds;
            return double.IsNaN(estimate) || double.IsInfinity(estimate) || sum <= 0 ? measured : (estimate + measured) / 2.0;
        }
    }
}
