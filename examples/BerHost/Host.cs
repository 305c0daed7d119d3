using Agilent.BasebandStudio.N5103.BER;
using Agilent.BasebandStudio.N5103.CommonUtilities;
using Agilent.BasebandStudio.N5103.Hardware;

namespace BerHost
{
    /// <summary>
    /// What the host application does with the block: it creates BerController, hands it the status
    /// monitor, the message monitor and the hardware, and streams the demodulated uplink to it.
    /// </summary>
    internal class Host
    {
        internal const int FramesPerBuffer = 8;

        internal readonly BerController Ber = new BerController();
        internal readonly StatusMonitorModel StatusMonitor = new StatusMonitorModel();
        internal readonly MessageMonitorModel MessageMonitor = new MessageMonitorModel();
        internal readonly HgController Hardware = new HgController();
        internal int Completions = 0;
        internal Uplink Uplink = null;

        internal Host()
        {
            Ber.StatusMonitorModel = StatusMonitor;
            Ber.MessageMonitorModel = MessageMonitor;
            Ber.SetHardwareSystem(Hardware);
            Ber.SampleWidth = 8;
            Ber.OverSamplingRatio = 2;
            Ber.OnBerComplete += (sender, e) => Completions++;
        }

        /// <summary>Start() and IntermediateStart(), then the UE sends the uplink that the settings expect.</summary>
        internal void StartSession(int fade)
        {
            Ber.Start();
            Ber.IntermediateStart();
            Uplink = new Uplink(Ber, fade);
        }

        /// <summary>Streams buffers of the uplink until OnBerComplete fires or maxBuffers are streamed.</summary>
        internal void Stream(int maxBuffers)
        {
            int completions = Completions;
            for (int n = 0; n < maxBuffers && Completions == completions; n++)
            {
                Ber.ProcessData(Uplink.NextBuffer(FramesPerBuffer));
            }
        }
    }
}
