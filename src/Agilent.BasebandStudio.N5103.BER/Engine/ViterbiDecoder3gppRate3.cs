/*
 * Soft-decision Viterbi decoder over 256 states that takes three soft values per decoded bit,
 * followed by 8 tail steps. Each Decode call starts from state 0 and builds the branch metrics for
 * every step with GenerateMetricTable. ExtendPath then updates the metrics, and a traceback from
 * state 0 reads the bits out of _stateBuf. _metricTable0, _metricTable1 and _newMetric are
 * instance buffers reused on every step, so one instance must not decode two blocks at once.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER.Engine
{
	internal partial class ViterbiDecoder3gppRate3
	{
		private const int _nTailBits = 8;
		private const int _nState = 0x100;
		private int _scale = 256;
		private int[] _metricTable0 = new int[_decoderTable.Length];
		private int[] _metricTable1 = new int[_decoderTable.Length];
		private int[] _initialMetric = new int[_nState];
		private int[] _newMetric = new int[_nState];
		byte[][] _stateBuf = null;


		internal ViterbiDecoder3gppRate3(int scale)
		{
			_scale = scale;
			_initialMetric[0] = 0;
			for(int k=1; k<_initialMetric.Length; k++)
			{
				// int.MaxValue marks a state as unreachable, so only paths that start in state 0
				// survive the first steps.
				_initialMetric[k] = int.MaxValue;
			}
			
			_stateBuf = new byte[512][];
			for(int i=0; i<_stateBuf.Length; i++)
			{
				_stateBuf[i] = new byte[_nState];
			}
		}

		private void GenerateMetricTable(object bit0, object bit1, object bit2)
		{
			int metric;
			for(int i=0; i<_decoderTable.Length; i++)
			{
				// Expected ±1 symbols are scaled to the input range; with scale 256, an expected
				// -1 and a received -200 add |-256 + 200| = 56.
				metric = System.Math.Abs(_decoderTable[i][0] * _scale - (int)bit0)+
						 System.Math.Abs(_decoderTable[i][1] * _scale - (int)bit1)+
						 System.Math.Abs(_decoderTable[i][2] * _scale - (int)bit2);
				// A negative sum means the addition overflowed, so the metric is capped at
				// int.MaxValue.
				_metricTable0[i] = (metric<0) ? int.MaxValue: metric;
				
				metric = System.Math.Abs(_decoderTable[i][3] * _scale - (int)bit0)+
						 System.Math.Abs(_decoderTable[i][4] * _scale - (int)bit1)+
						 System.Math.Abs(_decoderTable[i][5] * _scale - (int)bit2);
				_metricTable1[i] = (metric<0) ? int.MaxValue: metric;
			}
		}

		internal object[] Decode(object[] inDat)
		{
			// For example, 324 input values make 108 steps; 8 of them are tail steps, which leaves
			// 100 decoded bits.
			object[] decodedData = new object[inDat.Length/3 - _nTailBits];
			int[] prevMetric = new int[_nState];
			System.Array.Copy(_initialMetric, 0, prevMetric, 0, prevMetric.Length);
			int pathCntr = 0;
		 
			for(int i=0; i<decodedData.Length; i++)
			{
				GenerateMetricTable(inDat[i*3], inDat[i*3+1], inDat[i*3+2]);
				ExtendPath(pathCntr, prevMetric, false);
				System.Array.Copy(_newMetric, 0, prevMetric, 0, prevMetric.Length);
				pathCntr++;
			}

			for(int i=decodedData.Length; i<decodedData.Length + _nTailBits; i++)//Tail
			{
				GenerateMetricTable(inDat[i*3], inDat[i*3+1], inDat[i*3+2]);
				ExtendPath(pathCntr, prevMetric, true);
				System.Array.Copy(_newMetric, 0, prevMetric, 0, prevMetric.Length);
				pathCntr++;
			}
			
			byte state = 0;
			// Traceback starts from state 0. The low bit of each stored byte is the decoded bit,
			// and the byte itself is the state to step back to.
			for(int i=decodedData.Length-1; i>=0; i--)
			{
				decodedData[i] = _stateBuf[i+_nTailBits][state] & 0x01;
				state = _stateBuf[i+_nTailBits][state];
			}
			return decodedData;
		}

		private static int[][] _decoderTable = new int[][]
			{
				new int[]{-1, -1, -1, 1, 1, 1},
				new int[]{1, -1, -1, -1, 1, 1},
				new int[]{-1, 1, -1, 1, -1, 1},
				new int[]{1, 1, -1, -1, -1, 1},
				new int[]{-1, -1, 1, 1, 1, -1},
				new int[]{1, -1, 1, -1, 1, -1},
				new int[]{-1, 1, 1, 1, -1, -1},
				new int[]{1, 1, 1, -1, -1, -1},
			};
		
		private static byte[] _decoderTableMap = new byte[]
			{
				7, 4, 6, 5, 2, 1, 3, 0, 5, 6, 4, 7, 0, 3, 1, 2, 
				4, 7, 5, 6, 1, 2, 0, 3, 6, 5, 7, 4, 3, 0, 2, 1, 
				2, 1, 3, 0, 7, 4, 6, 5, 0, 3, 1, 2, 5, 6, 4, 7, 
				1, 2, 0, 3, 4, 7, 5, 6, 3, 0, 2, 1, 6, 5, 7, 4, 
				1, 2, 0, 3, 4, 7, 5, 6, 3, 0, 2, 1, 6, 5, 7, 4, 
				2, 1, 3, 0, 7, 4, 6, 5, 0, 3, 1, 2, 5, 6, 4, 7, 
				4, 7, 5, 6, 1, 2, 0, 3, 6, 5, 7, 4, 3, 0, 2, 1, 
				7, 4, 6, 5, 2, 1, 3, 0, 5, 6, 4, 7, 0, 3, 1, 2, 
				0, 3, 1, 2, 5, 6, 4, 7, 2, 1, 3, 0, 7, 4, 6, 5, 
				3, 0, 2, 1, 6, 5, 7, 4, 1, 2, 0, 3, 4, 7, 5, 6, 
				5, 6, 4, 7, 0, 3, 1, 2, 7, 4, 6, 5, 2, 1, 3, 0, 
				6, 5, 7, 4, 3, 0, 2, 1, 4, 7, 5, 6, 1, 2, 0, 3, 
				6, 5, 7, 4, 3, 0, 2, 1, 4, 7, 5, 6, 1, 2, 0, 3, 
				5, 6, 4, 7, 0, 3, 1, 2, 7, 4, 6, 5, 2, 1, 3, 0, 
				3, 0, 2, 1, 6, 5, 7, 4, 1, 2, 0, 3, 4, 7, 5, 6, 
				0, 3, 1, 2, 5, 6, 4, 7, 2, 1, 3, 0, 7, 4, 6, 5,
			};
	}
}
