namespace IXVEVO.IndependentDiscovery
{
    /// <summary>
    /// A range of IPv4 addresses as the caller wrote them; DiscoveryFacade checks them when the
    /// discovery is requested.
    /// </summary>
    public class IPRange
    {
        public string StartIpAddress { get; set; }
        public string EndIpAddress { get; set; }
    }
}
