using System.ServiceModel;

namespace IXVEVO.Imaging.Wjp.Communication.Protocol.Web.Services.DigitalSendingService
{
    /// <summary>
    /// Client contract of the adaptor service that turns an LEDM probe match into a WS probe match.
    /// </summary>
    [ServiceContract]
    public interface IDigitalSendingService
    {
        [OperationContract]
        GetAdaptedProbeMatchResponse GetAdaptedProbeMatch(GetAdaptedProbeMatchRequest request);
    }

    [MessageContract]
    public class GetAdaptedProbeMatchRequest
    {
        [MessageBodyMember]
        public string LedmProbeMatch;

        public GetAdaptedProbeMatchRequest(string ledmProbeMatch)
        {
            LedmProbeMatch = ledmProbeMatch;
        }
    }

    [MessageContract]
    public class GetAdaptedProbeMatchResponse
    {
        [MessageBodyMember]
        public string WSProbeMatch;
    }
}
