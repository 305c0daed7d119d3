/*
 * Tracks the BER state as one of four BerInternalState values, starting at DORMANT, and raises
 * BERStateChanged whenever code in this assembly assigns State. GetState exposes the value
 * publicly while only the assembly can set it.
 */
using System;
using System.Diagnostics;

namespace Agilent.BasebandStudio.N5103.BER
{
    public delegate void BERStateChangedEventHandler(object sender, EventArgs e);

    public enum BerInternalState
    {
        DORMANT,
        IDLE,
        READY,
        RUN
    }

    public class BerStateMachine
    {
        BerInternalState _state;

        public event BERStateChangedEventHandler BERStateChanged;

        /// <summary>
        /// Public flag with no logic here; the constructor sets it to false.
        /// </summary>
        public bool SyncRequest;

        #region constructors / destructors

        internal BerStateMachine()
        {
            _state = BerInternalState.DORMANT;
            SyncRequest = false;
        }

        #endregion

        #region members

        public BerInternalState GetState()
        {
            return this.State;
        }

        #endregion

        #region properties

        internal BerInternalState State
        {
            get { return _state; }
            set
            {
                if (value != _state)
                {
                    _state = value;
                }

                // The event fires on every assignment, even when the value is unchanged, so
                // subscribers may see repeated notifications.
                if (BERStateChanged != null)
                {
                    BERStateChanged(this, new EventArgs());
                }
            }
        }

        #endregion

        #region private helpers

        /// <summary>
        /// With Conditional("DEBUG"), calls to this method are removed from builds that do not
        /// define DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        void DiagMsg(string msg)
        {
        }

        #endregion

    }
}
