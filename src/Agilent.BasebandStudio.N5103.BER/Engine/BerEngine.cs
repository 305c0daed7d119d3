/*
 * Defines uint-backed enums for uplink coding parameters, each tagged with a spec reference, and
 * the internal interface a BER engine implements. The interface pairs a synchronization step that
 * reports success as a bool with a measurement step, a counter reset taking an upper limit, and
 * access to the engine's ErrorCounter.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    #region Basic Types

    // ref. 25212-650, 1-2
    enum LinkDirectionEnum : uint
    {
        UP = 0,
        DOWN = 1,
    }

    // ref. 25212-650, 1-2
    enum PhyChDataTypeEnum : uint
    {
        RAW_DATA = 0,
        TRANSPORT_CH = 1,
    }

    // ref. 25212-650, 1-4
    enum TTIEnum : uint
    {
        /// <summary>
        /// Starts at 1, not 0, so casting 0 to TTIEnum gives no named value.
        /// </summary>
        TTI_10msec = 1,
        TTI_20msec = 2,
        TTI_40msec = 3,
        TTI_80msec = 4
    }

    // ref. 25212-650, 1-2
    enum ModulationEnum : uint
    {
        MOD_QPSK = 0
    }

    // ref. 25212-650, 3-2
    enum ChannelCodingTypeEnum : uint
    {
        NONE = 0,
        CONV = 1,
        TURBO = 2,
    }

    // ref. 25212-650, 3-2
    enum ChannelCodingRateEnum : uint
    {
        RATE1 = 0,
        RATE2 = 1,
        RATE3 = 2,
    }

    // ref. 25212-650, 4-1
    enum CRCSizeEnum : uint
    {
        CRC_0 = 0,
        CRC_8 = 1,
        CRC_12 = 2,
        CRC_16 = 3,
        CRC_24 = 4,
    }
    #endregion

    /// <summary>
    /// SyncThreshold is a settable double exposed alongside the methods below.
    /// </summary>
    internal interface BerEngine
    {
        double SyncThreshold { get; set; }

        ErrorCounter GetErrorCounter();
        bool Apply();
        void ResetErrorCounter(int upperLimit);
        bool Synchronization(int[] iData);
        void Measurement(int[] iData);
    }
}
