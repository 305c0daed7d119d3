/*
 * Declares the contract for a sink that takes StreamingBuffer data, with start, stop, intermediate
 * start and stop, dispose, and a ReadyForData check.
 */
using Agilent.BasebandStudio.N5101A;

namespace Agilent.BasebandStudio.N5103.Uplink
{
    public interface Destination
    {
        void Start();

        void Stop();

        void Dispose();

        void IntermediateStart();

        void IntermediateStop();

        void ProcessData(StreamingBuffer data);

        bool ReadyForData { get;}
    }
}
