/*
 * Runs one BER or BLER measurement from up to four positional arguments. Host wires the
 * controller, the monitors and the hardware, and Uplink generates the data. Main streams until
 * completion or MaxBuffers, then prints every posted message and status. It returns 1 when a
 * setting is rejected with an ArgumentException, and 0 otherwise.
 */
using System;
using Agilent.BasebandStudio.N5103.BER;
using Agilent.BasebandStudio.N5103.CommonUtilities;

namespace BerHost
{
    /// <summary>
    /// Runs one measurement on the uplink stand-in and prints the messages and statuses.
    ///   dotnet run --project examples/BerHost -- [PN9|DCH1|DCH2] [BER|BLER] [count] [fade]
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// With Host.FramesPerBuffer at 8, this caps a run at 8000 radio frames. The run then stops
        /// even if OnBerComplete never fired.
        /// </summary>
        private const int MaxBuffers = 1000;

        private static int Main(string[] args)
        {
            // Defaults are DCH1, BER, a count of 10000 and fade 0; Uplink inverts no frame unless
            // fade is above 0.
            string target = args.Length > 0 ? args[0] : "DCH1";
            string type = args.Length > 1 ? args[1] : "BER";
            int count = args.Length > 2 ? int.Parse(args[2]) : 10000;
            int fade = args.Length > 3 ? int.Parse(args[3]) : 0;

            Host host = new Host();
            try
            {
                // "PN9" is not a TargetChannel name, so it selects raw PN9 data on the DPDCH
                // instead.
                if (target == "PN9")
                {
                    host.Ber.DPDCHDataType = DPDCHDataType.PN9;
                }
                else
                {
                    // An unknown name such as DCH3 makes Enum.Parse throw ArgumentException. A
                    // count the setter refuses, such as 1, throws ArgumentOutOfRangeException,
                    // which the same catch takes.
                    host.Ber.TargetChannel = Enum.Parse<TargetChannel>(target);
                }
                host.Ber.MeasurementType = Enum.Parse<MeasurementType>(type);
                host.Ber.NumberOfBitsOrBlocks = count;
            }
            catch (ArgumentException e)
            {
                Console.WriteLine(e.Message);
                return 1;
            }

            // Starts the session only after all settings are made, because StartSession builds the
            // Uplink from the controller's settings at that moment.
            host.StartSession(fade);
            host.Stream(MaxBuffers);
            host.Ber.IntermediateStop();
            host.Ber.Stop();

            foreach (Message m in host.MessageMonitor.Messages)
            {
                Console.WriteLine(m.Type + ": " + m.Text);
            }
            foreach (Status s in host.StatusMonitor.Statuses)
            {
                Console.WriteLine(s.Name + ": " + s.Value);
            }
            return 0;
        }
    }
}
