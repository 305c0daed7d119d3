namespace Agilent.BasebandStudio.N5103.BER.Engine
{
    public delegate void ErrorCountCompleteHandler(object sender, ErrorCounterEventArgs e);
}
