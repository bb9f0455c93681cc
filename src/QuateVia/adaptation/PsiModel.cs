/*
 * Keeps a grid posterior over the threshold and slope of a logistic psychometric function whose
 * guess and lapse rates are fixed, starting from a uniform prior. Each call to update multiplies
 * every grid cell by the likelihood of the given answer and renormalises, so the posterior is the
 * only state that changes after construction. getBestX reads that posterior to pick, among the
 * candidate levels, the one whose answer is expected to leave the least entropy. A caller
 * alternates getBestX, a trial and update, and reads mean and confInterval from the per-parameter
 * marginals at any point.
 */
using System;

namespace QuateVia.adaptation
{
    /// <summary>
    /// Bayesian adaptive estimation of a psychometric function (the Psi method of Kontsevich and Tyler).
    /// The probability of a correct answer at stimulus level x is
    /// guessRate + (1 - guessRate - lapseRate) / (1 + exp(-(x - threshold) / slope)),
    /// where the slope is the spread of the function in stimulus units. Parameter 0 is the threshold, 1 the slope.
    /// </summary>
    public class PsiModel
    {
        private readonly double[] xvals;
        private readonly double[][] paramValues;
        private readonly double guessRate;
        private readonly double lapseRate;

        // Posterior probability of each (threshold, slope) pair
        private readonly double[,] posterior;

        public PsiModel(double[] xvals, double thresholdMin, double thresholdMax, int thresholdSteps,
            double slopeMin, double slopeMax, int slopeSteps, double guessRate, double lapseRate)
        {
            // The candidate levels are kept as given and are the only values getBestX can return.
            this.xvals = xvals;
            this.guessRate = guessRate;
            this.lapseRate = lapseRate;
            // Row 0 of paramValues is the threshold grid and row 1 the slope grid, in the same
            // order as the two posterior indices.
            paramValues = new double[][] { Steps(thresholdMin, thresholdMax, thresholdSteps), Steps(slopeMin, slopeMax, slopeSteps) };

            posterior = new double[thresholdSteps, slopeSteps];
            // Uniform prior that sums to 1, e.g. a 10 × 5 grid gives every cell 0.02.
            double prior = 1.0 / (thresholdSteps * slopeSteps);
            for (int a = 0; a < thresholdSteps; a++)
            {
                for (int b = 0; b < slopeSteps; b++)
                {
                    posterior[a, b] = prior;
                }
            }
        }

        private static double[] Steps(double min, double max, int count)
        {
            double[] values = new double[count];
            for (int i = 0; i < count; i++)
            {
                // Evenly spaced with both ends included, e.g. min 0, max 1, count 5 gives 0, 0.25,
                // 0.5, 0.75, 1; a count of 1 yields min alone, so count - 1 is never used as a
                // divisor.
                values[i] = count == 1 ? min : min + (max - min) * i / (count - 1);
            }
            return values;
        }

        private double CorrectProbability(double x, double threshold, double slope)
        {
            // At x equal to the threshold the exponential is 1, so with guess 0.5 and lapse 0.02
            // the result is 0.5 + 0.48 / 2 = 0.74; it rises towards 1 - lapseRate for high x and
            // falls towards guessRate for low x.
            return guessRate + (1 - guessRate - lapseRate) / (1 + Math.Exp(-(x - threshold) / slope));
        }

        /// <summary>Adds the answer (1 = correct, 0 = wrong) given at stimulus level x.</summary>
        public void update(double x, int response)
        {
            // Bayes' rule in two passes: the normaliser is only known after every cell has been
            // multiplied by its likelihood.
            double total = 0;
            for (int a = 0; a < paramValues[0].Length; a++)
            {
                for (int b = 0; b < paramValues[1].Length; b++)
                {
                    double p = CorrectProbability(x, paramValues[0][a], paramValues[1][b]);
                    // Any response other than 1 is taken as a wrong answer.
                    posterior[a, b] *= response == 1 ? p : 1 - p;
                    total += posterior[a, b];
                }
            }

            for (int a = 0; a < paramValues[0].Length; a++)
            {
                for (int b = 0; b < paramValues[1].Length; b++)
                {
                    posterior[a, b] /= total;
                }
            }
        }

        /// <summary>The stimulus level whose answer is expected to leave the least entropy in the posterior.</summary>
        public double getBestX()
        {
            int thresholds = paramValues[0].Length;
            int slopes = paramValues[1].Length;
            // Per-cell likelihoods of a correct answer at the current candidate, filled in the
            // first loop and reused by the second.
            double[,] p = new double[thresholds, slopes];

            // Strict comparison below keeps the earliest candidate on ties.
            double bestX = xvals[0];
            double bestEntropy = double.MaxValue;

            for (int i = 0; i < xvals.Length; i++)
            {
                double correct = 0;
                for (int a = 0; a < thresholds; a++)
                {
                    for (int b = 0; b < slopes; b++)
                    {
                        p[a, b] = CorrectProbability(xvals[i], paramValues[0][a], paramValues[1][b]);
                        // Predictive probability of a correct answer at this level, averaged over
                        // the posterior.
                        correct += posterior[a, b] * p[a, b];
                    }
                }

                double entropyCorrect = 0;
                double entropyWrong = 0;
                for (int a = 0; a < thresholds; a++)
                {
                    for (int b = 0; b < slopes; b++)
                    {
                        // Posterior that update would produce after a correct answer (pc) or a
                        // wrong one (pw) at this level.
                        double pc = posterior[a, b] * p[a, b] / correct;
                        double pw = posterior[a, b] * (1 - p[a, b]) / (1 - correct);
                        // Cells with zero probability add nothing to the entropy, which skips
                        // taking the log of 0.
                        if (pc > 0)
                        {
                            entropyCorrect -= pc * Math.Log(pc);
                        }
                        if (pw > 0)
                        {
                            entropyWrong -= pw * Math.Log(pw);
                        }
                    }
                }

                // Entropy after each outcome, weighted by how likely that outcome is.
                double expectedEntropy = correct * entropyCorrect + (1 - correct) * entropyWrong;
                if (expectedEntropy < bestEntropy)
                {
                    bestEntropy = expectedEntropy;
                    bestX = xvals[i];
                }
            }

            return bestX;
        }

        // Posterior distribution of one parameter
        private double[] Marginal(int param)
        {
            double[] marginal = new double[paramValues[param].Length];
            for (int a = 0; a < paramValues[0].Length; a++)
            {
                for (int b = 0; b < paramValues[1].Length; b++)
                {
                    // Sums out the other parameter: for the threshold each row a is totalled over
                    // all slopes, for the slope each column b over all thresholds.
                    marginal[param == 0 ? a : b] += posterior[a, b];
                }
            }
            return marginal;
        }

        /// <summary>Posterior mean of the parameter (0 = threshold, 1 = slope).</summary>
        public double mean(int param)
        {
            double[] marginal = Marginal(param);
            double sum = 0;
            for (int i = 0; i < marginal.Length; i++)
            {
                // The marginal sums to 1 because update keeps the posterior normalised, so this
                // weighted sum is the expectation over the grid.
                sum += marginal[i] * paramValues[param][i];
            }
            return sum;
        }

        /// <summary>Lower and upper limit of the central credible interval of the parameter at the given level (e.g. .95).</summary>
        public double[] confInterval(int param, double level)
        {
            double[] marginal = Marginal(param);
            // Level 0.95 gives tails 0.025 and 0.975.
            double lowerTail = (1 - level) / 2;
            double upperTail = 1 - lowerTail;

            // Starts at the grid ends, which stay in place if the running sum never reaches a
            // tail.
            double[] interval = { paramValues[param][0], paramValues[param][marginal.Length - 1] };
            double cumulative = 0;
            bool lowerFound = false;
            for (int i = 0; i < marginal.Length; i++)
            {
                // Example marginal 0.01, 0.02, 0.9, 0.07: sums 0.01, 0.03, 0.93, 1.0 put the lower
                // limit at index 1 and the upper at index 3; one heavy cell can set both limits at
                // once.
                cumulative += marginal[i];
                if (!lowerFound && cumulative >= lowerTail)
                {
                    interval[0] = paramValues[param][i];
                    lowerFound = true;
                }
                if (cumulative >= upperTail)
                {
                    interval[1] = paramValues[param][i];
                    break;
                }
            }
            return interval;
        }
    }
}
