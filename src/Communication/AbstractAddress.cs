using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication
{
    /// <summary>
    /// Abstract class for all Address types. Provides common implementation.
    /// </summary>
    public abstract class AbstractAddress
    {
        
        /// <summary>
        /// port number for JetDirect Extended, NO_PORT if not applicable
        /// </summary>
        private Communication.JetDirectPort jdExPortNumber;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public AbstractAddress()
        {
            this.jdExPortNumber = JetDirectPort.NO_PORT;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="port">
        /// port number for the address.
        /// </param>
        public AbstractAddress(Communication.JetDirectPort port)
        {
            this.jdExPortNumber = port;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="jetDirectExPortNumber">
        /// JetDirect Port number for the device address 
        /// if jetdirect ExPort Applicable.
        /// </param>
        public AbstractAddress(int jetDirectExPortNumber)
        {
            this.jdExPortNumber = 
                (Communication.JetDirectPort) System.Enum.ToObject(
                typeof(Communication.JetDirectPort), 
                jetDirectExPortNumber);
        }

       
        /// <summary>
        /// JetDirect port number for the device address if JetDirect ExPort Applicable,
        /// NO_PORT if not.
        /// </summary>
        public Communication.JetDirectPort JDExPortNumber
        {
            get
            {
                return jdExPortNumber;
            }
            set
            {
                jdExPortNumber = value;
            }
        }
        
				
    }

}
