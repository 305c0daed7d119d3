using System;
using System.Buffers.Binary;
using Agilent.BasebandStudio.N5101A;

namespace Agilent.BasebandStudio.N5103.BER
{
   public partial class BerController
   {
      /// <summary>
      /// Demodulated stream to { iData, qData }: 8 bytes a symbol, I then Q, each a little-endian Int32.
      /// </summary>
      private int[][] ConvertStreamDataToIq(StreamingBuffer data)
      {
         // Integer division drops a trailing partial symbol: a Length of 20 gives 2 symbols, and
         // the last 4 bytes are not read.
         int nSymbols = data.Length / 8;
         int[] iData = new int[nSymbols];
         int[] qData = new int[nSymbols];
         for (int i = 0; i < nSymbols; i++)
         {
            // Reads are relative to data.Offset, so a block that starts inside a larger array is
            // read in place.
            iData[i] = BinaryPrimitives.ReadInt32LittleEndian(data.Data.AsSpan(data.Offset + i * 8));
            qData[i] = BinaryPrimitives.ReadInt32LittleEndian(data.Data.AsSpan(data.Offset + i * 8 + 4));
         }

         Diag.DumpDemodData(data.Data, data.Offset, data.Length);
         Diag.DumpDemodData(iData, qData);

         return new int[][] { iData, qData };
      }
   }
}
