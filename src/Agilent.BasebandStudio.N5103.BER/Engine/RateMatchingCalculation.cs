using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    /// <summary>
    /// An utility class which can be used to calculate the number of:
    /// bits need to be repeated/punctured per radio frame for each transport channel
    /// (See 3GPP TS25.212 subsection 4.2.7 for detail).
    /// </summary>
    class RateMatchingCalculation
    {
        /// <summary> An array which stores the number of
        /// bits to be punctured/repeated in each radio frame.
        /// Its size is equal to the number of transport channels.
        /// </summary>
        private int[] _deltaNij;

        /// <summary>
        /// Construct a RateMatchingCalculation instance.
        /// </summary>
        /// <param name="trchParam">An array of TrChSetting class instance
        /// wchich stores a transport format environment.</param>
        /// <param name="nPhyBits">The number of bits in a PhysicalDataChannel radio frame.</param>
        internal RateMatchingCalculation(TrChSetting[] trchParam, int nPhyBits)
        {
            _deltaNij = new int[trchParam.Length];
            RateMatchingBitNumberCalculation(trchParam, nPhyBits);
        }

        /// <summary>
        /// Calculate the number of bits to be punctured/repeated in each radio frame.
        /// </summary>
        /// <param name="trchParam">An array of TrChSetting class instance
        /// wchich stores a transport format environment.</param>
        /// <param name="nPhyBits">The number of bits in a PhysicalDataChannel radio frame.</param>
        private void RateMatchingBitNumberCalculation(TrChSetting[] trchParam, int nPhyBits)
        {
            int TC = trchParam.Length;

            int[] Eij = new int[TC + 1];
            Eij[0] = 0;

            double denominator = 0;
            for (int i = 0; i < TC; i++)
            {
                // If every N * RM product is zero, the divisions below give NaN, and
                // Convert.ToInt32 throws OverflowException.
                denominator += (double)trchParam[i].NumberOfFrameBits * trchParam[i].RMAttr;
            }

            // Eij[i] is the floored cumulative share of nPhyBits for channels 0..i-1. The last
            // entry equals nPhyBits, so the per-channel sizes sum exactly to nPhyBits.
            for (int i = 1; i < Eij.Length; i++)
            {
                double numerator = 0;

                for (int j = 0; j <= i - 1; j++)
                {
                    numerator += (double)trchParam[j].NumberOfFrameBits * trchParam[j].RMAttr;
                }

                Eij[i] = Convert.ToInt32(Math.Floor(numerator * nPhyBits / denominator));
            }

            for (int i = 0; i < TC; i++)
            {
                // For example, channels with N = 100, RM = 1 and N = 50, RM = 2 at 300 bits give
                // Eij of 0, 150, 300, and deltas of 50 and 100.
                _deltaNij[i] = Eij[i + 1] - Eij[i] - trchParam[i].NumberOfFrameBits;
            }
        }

        /// <summary>
        /// Method for accessing the number of bits to be 
        /// punctured/repeated per radio frame for each transport channel.
        /// </summary>
        /// <value>The number of bits to be punctured/repeated.</value>
        internal int deltaNij(int ch)
        {
            return _deltaNij[ch];
        }
    }
}
