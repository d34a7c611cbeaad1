using System;
using System.Linq;
using IXVEVO.Imaging.Wjp.Communication.Protocol.Snmp;
using IXVEVO.Imaging.Wjp.Sdk.Core.Framework;

namespace IXVEVO.Imaging.Wjp.Communication
{
    public class OneWattHelper
    {

        /// <summary>
        /// Internal Enum for setting the power state of a device.
        /// </summary>
        internal enum PowerStates
        {   
            ePowerStateUnknown,
            ePowerStateAwake,
            ePowerStatePowerSave,
            ePowerStateSleep,
            ePowerStateOff,
            ePowerStateTransitioningToAwake,
            ePowerStateTransitioningToPowerSave,
            ePowerStateTransitioningToSleep,
            ePowerStateTransitioningToOff,
            ePowerStateReboot,
            ePowerStateAutoOff,
            ePowerState1Watt
        };

        /// <summary>
        /// OID used for sending a wake operation using SNMP.	
        /// </summary>
        public static string oneWattWake = "1.3.6.1.2.1.1.1.0";
        
        /// <summary>
        /// OID used for probing the power state of a device using SNMP.
        /// </summary>
        public static string oneWattProbe = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.1.65.0";

        private ISnmp _snmpComponent;

        private ITracer tracer = InstrumentationFactory.CreateTracer(typeof(OneWattHelper).FullName);

        /// <summary>
        /// Initializes the underlying snmp component.
        /// </summary>
        /// <param name="snmp">The snmp component to use.</param>
        public OneWattHelper(ISnmp snmp)
        {
            _snmpComponent = snmp;
        }

        
        //--------------------------
        // Internal properties
        //--------------------------

         
        /// <summary>
        /// Gets/Sets the underlying snmp component.
        /// </summary>
        internal ISnmp SnmpComponent
        {
            get { return _snmpComponent; }
            set { _snmpComponent = value; }
        }

        /// <summary>
        /// Sends a wake operation to the provided ip address.  
        /// </summary>
        /// <param name="ip">The address to send the wake operation to.</param>
        /// <returns>True if sent ok, false otherwise.</returns>
        internal bool Wake(IPV4Address ip)
        {
            try
            {   //uses OID: "public 1.3.6.1.2.1.1.1.0 timeout=3000ms retries=15"
                Snmpv1Args args = new Snmpv1Args(ip, SnmpRequestType.Get);
                args.Port = 161;
                args.Retries = 15;
                args.Timeout = 3000;
                args.Type = SnmpRequestType.Get;
                args.Address = ip;
                args.Add(new SnmpVar(OneWattHelper.oneWattWake));

                SnmpResults results = SnmpComponent == null ? null : SnmpComponent.SnmpRequest(args);

                if (results != null)
                {
                    SnmpVar value = results[OneWattHelper.oneWattWake];
                    if ((value != null) && (value.Error == SnmpErrorType.NoError) &&
                        (value.Type == SnmpValueType.OctetString))
                    {
                        //Now this is an odd thing as this request is a get, but passes back a null value for the 
                        // oid, only way we know if it was a success or not is to get the type from the oid structure
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                tracer.Warning("Wake() - Caught exception", e);
                return false;
            }

            return false;
        }

        /// <summary>
        /// Probes for the power state of a device at the specified ip address.
        /// </summary>
        /// <param name="ip">The address of the device to probe.</param>
        /// <returns>The power state, ePowerStateUnknown if a problem occurs or the device does not respond.</returns>
        internal PowerStates Probe(IPV4Address ip)
        {

            PowerStates state = PowerStates.ePowerStateUnknown;
            try
            {   
                //uses OID: "public 1.3.6.1.4.1.11.2.3.9.4.2.1.1.1.65.0 (0x4041) timeout=1000ms retries=3"
                Snmpv1Args args = new Snmpv1Args(ip, SnmpRequestType.Get);
                args.Port = 161;
                args.Retries = 3;
                args.Timeout = 1000;
                args.Type = SnmpRequestType.Get;
                args.Address = ip;
                args.Add(new SnmpVar(OneWattHelper.oneWattProbe));

                SnmpResults results = SnmpComponent == null ? null : SnmpComponent.SnmpRequest(args);

                if (results != null)
                {
                    SnmpVar value = results[OneWattHelper.oneWattProbe];
                    if ((value != null) && (value.Error == SnmpErrorType.NoError) &&
                        (value.Type == SnmpValueType.Integer))
                    {
                        try
                        {
                            state = (PowerStates)Enum.Parse(typeof(PowerStates), value.Value.ToString());
                        }
                        catch (Exception)
                        {   
                            state = PowerStates.ePowerStateUnknown;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                tracer.Warning("Probe() - Caught exception", e);
                state = PowerStates.ePowerStateUnknown;
            }

            return state;
        }

     
        /// <summary>
        /// Probes the power state of the device at the ip address provided, and turns the 
        /// device on if the device is currently in 1 watt mode.
        /// </summary>
        /// <param name="ip">The ip address of the device to probe and f appropriate wake.</param>
        /// <param name="wakeOnNoResponse">Set to true to fail safe wake the device even if the probe failes.</param>
        /// <returns>True if the power state is 1watt and the device was definitely awoken.</returns>
        public bool ProbeAndWake(IPV4Address ip, bool wakeOnNoResponse) 
        {
            bool wakeRequestSuccessful = false;
            PowerStates powerState = PowerStates.ePowerStateUnknown;

            try
            {
                powerState = Probe(ip);
                if ( powerState == PowerStates.ePowerState1Watt ||
                    (wakeOnNoResponse && (powerState == PowerStates.ePowerStateUnknown)) )
                {
                    wakeRequestSuccessful = Wake(ip);
                }

            }
            catch (Exception e)
            {
                tracer.Warning("ProbeAndWake() - Caught exception", e);
                powerState = PowerStates.ePowerStateUnknown;
            }

            return wakeRequestSuccessful;
        }
    }



}
