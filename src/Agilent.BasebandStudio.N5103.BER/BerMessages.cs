/*
 * Declares a delegate type with the standard sender and EventArgs signature.
 */
using System;

namespace Agilent.BasebandStudio.N5103.BER
{
    public delegate void BerCompleteHandler(object sender, EventArgs e);
}
