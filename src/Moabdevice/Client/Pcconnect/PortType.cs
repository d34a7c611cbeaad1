namespace IXVEVO.Imaging.Wjp.Moabdevice.Client.Pcconnect
{
    /// <summary>
    /// How a printer is attached to its PC.
    /// </summary>
    public enum PortType
    {
        USB,
        LPT,
        DOT4
    }
}
