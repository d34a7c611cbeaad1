namespace IXVEVO.Imaging.Wjp.Communication
{
    /// <summary>
    /// enum for specifying the port number of a device.
    /// </summary>
    public enum JetDirectPort
    {
        NO_PORT,
        PORT_1,
        PORT_2,
        PORT_3,
        PORT_4,
        PORT_5,
        PORT_6,
        PORT_7,
        PORT_8,
    }
}
