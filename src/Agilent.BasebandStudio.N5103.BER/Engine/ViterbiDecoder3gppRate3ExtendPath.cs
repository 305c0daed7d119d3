namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal partial class ViterbiDecoder3gppRate3
	{
		/// <summary>
		/// Add-compare-select of one trellis step. A state is the last 8 input bits, the newest in bit 7;
		/// the predecessors of state s are p0 = (s << 1) & 0xFF and p1 = p0 | 1.
		/// During the tail only the states with bit 7 clear are reached.
		/// </summary>
		private void ExtendPath(int pathCntr, int[] prevMetric, bool tail)
		{
			int nReached = tail ? (_nState >> 1) : _nState;
			for(int s=0; s<_nState; s++)
			{
				if(s >= nReached)
				{
					_newMetric[s] = int.MaxValue;
					continue;
				}
				int p0 = (s << 1) & 0xFF;
				int m0 = AddMetric(prevMetric[p0], _metricTable0[_decoderTableMap[s]]);
				int m1 = AddMetric(prevMetric[p0 | 1], _metricTable1[_decoderTableMap[s]]);
				// On a tie the path through p0 is kept.
				_newMetric[s] = (m0 <= m1) ? m0 : m1;
				_stateBuf[pathCntr][s] = (byte)((m0 <= m1) ? p0 : (p0 | 1));
			}
		}

		// int.MaxValue marks a state not reached: the sum saturates there
		private static int AddMetric(int metric, int branchMetric)
		{
			// The sum is done in long so that MaxValue plus a branch metric cannot wrap negative
			// and win the comparison.
			return (int)System.Math.Min((long)metric + branchMetric, int.MaxValue);
		}
	}
}
