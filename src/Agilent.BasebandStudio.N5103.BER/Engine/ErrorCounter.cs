/*
 * Counts received bits and errors in fixed-size batches and signals each finished batch through an
 * event. ErrorCounterEventArgs carries no data, so handlers read NumberOfData, NumberOfError or
 * ErrorRatio from the sender before the reset that follows the event.
 */
namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    public delegate void ErrorCountCompleteHandler(object sender, ErrorCounterEventArgs e);

    public class ErrorCounterEventArgs : System.EventArgs
    {
    }

    /// <summary>
    /// Counts items and errors; when the count reaches CounterUpperLimit it raises
    /// OnErrorCountComplete and starts a new count.
    /// </summary>
    internal class ErrorCounter
    {
        private int _numberOfData = 0;
        private int _numberOfError = 0;
        private int _counterUpperLimit = 0;

        internal event ErrorCountCompleteHandler OnErrorCountComplete;

        internal int NumberOfData
        {
            get { return _numberOfData; }
        }

        internal int NumberOfError
        {
            get { return _numberOfError; }
        }

        internal double ErrorRatio
        {
            // Returns 0.0 for an empty count instead of dividing by zero; 3 errors in 1000 bits
            // gives 0.003.
            get { return (_numberOfData == 0) ? 0.0 : (double)_numberOfError / _numberOfData; }
        }

        internal int CounterUpperLimit
        {
            get { return _counterUpperLimit; }
            set { _counterUpperLimit = value; }
        }

        internal void CounterReset()
        {
            _numberOfData = 0;
            _numberOfError = 0;
        }

        internal void AddDataBit(int bit)
        {
            _numberOfData++;
            // Any nonzero value counts as an error, not just 1.
            if (bit != 0)
            {
                _numberOfError++;
            }
            // An equality test: with a limit of 0 or below, or one lowered beneath the current
            // count, the event does not fire here. With a limit of 1000, the 1000th call fires the
            // event while the counts still read 1000, then resets them.
            if (_numberOfData == _counterUpperLimit)
            {
                if (OnErrorCountComplete != null)
                {
                    OnErrorCountComplete(this, new ErrorCounterEventArgs());
                }
                CounterReset();
            }
        }
    }
}
