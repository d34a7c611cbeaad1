using log4net;
using System.Collections.Specialized;

namespace IXVEVO.Imaging.Wjp.Moab.Resolver
{
    class Oid
    {
        #region constants

        //Oid string constants

        /// <remarks>
        /// used by util
        /// </remarks>
        internal const string TREE_MIB2 = "1.3.6.1.2.1";

        /// <remarks>
        /// used by util
        /// </remarks>
        internal const string TREE_RES_MIB = "1.3.6.1.2.1.25";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string TREE_STD_PRINTER_MIB = "1.3.6.1.2.1.43";

        /// <remarks>
        /// used by util
        /// </remarks>
        internal const string TREE_HP = "1.3.6.1.4.1.11";

        /// <remarks>
        /// used by util
        /// </remarks>
        internal const string TREE_PML = "1.3.6.1.4.1.11.2.3.9.4.2";

        /// <remarks>
        /// used by util
        /// </remarks>
        internal const string SNMP_PROXY_REDIRECTOR = "1.3.6.1.4.1.11.2.3.9.14.1.5";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const int SNMP_PROXY_MAXPORTNUMBER = 16;

        /// <remarks>
        /// used by manager utility
        /// </remarks>
        internal const string OID_INSTANCE = ".0";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_SYS_DESCR = "1.3.6.1.2.1.1.1";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_SYS_DESCR = "1.3.6.1.2.1.1.1.0";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_SYS_UPTIME = "1.3.6.1.2.1.1.3";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_SYS_UPTIME = "1.3.6.1.2.1.1.3.0";

        /// <remarks>
        /// user by manager utility
        /// </remarks>
        internal const string OID_SYS_NAME = "1.3.6.1.2.1.1.5";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_SYS_NAME = "1.3.6.1.2.1.1.5.0";

        /// <remarks>
        /// used by util, manager
        /// </remarks>
        internal const string OID_IF_PHYS_ADDRESS = "1.3.6.1.2.1.2.2.1.6";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_IF_PHYS_ADDRESS = "1.3.6.1.2.1.2.2.1.6.0";

        /// <remarks>
        /// used by manager utility
        /// </remarks>
        internal const string OID_IP_AD_ENT_ADDR = "1.3.6.1.2.1.4.20.1.1";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_IP_AD_ENT_ADDR = ".0";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_RES_MIB_ID = "1.3.6.1.2.1.25.3.2.1.3";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_RES_MIB_ID = "1.3.6.1.2.1.25.3.2.1.3.1";

        /// <remarks>
        /// used by manager utility
        /// </remarks>
        internal const string OID_GD_STATUS_ID = "1.3.6.1.4.1.11.2.3.9.1.1.7";

        /// <remarks>
        /// used by manager
        /// </remarks>
        internal const string OID_INSTANCE_GD_STATUS_ID = "1.3.6.1.4.1.11.2.3.9.1.1.7.0";

        /// <remarks>
        /// Used by manager utility
        /// </remarks>
        internal const string OID_SCANNER_SCN_MODEL = "1.3.6.1.4.1.11.2.3.9.5.1.3";

        internal const string OID_INSTANCE_SCANNER_SCN_MODEL = "1.3.6.1.4.1.11.2.3.9.5.1.3.1.4.0";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_NP_NPI_PAE_CLASS = "1.3.6.1.4.1.11.2.4.3.8.3.2";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_INSTANCE_NP_NPI_PAE_CLASS = "1.3.6.1.4.1.11.2.4.3.8.3.2.0";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_NP_NPI_PAE_ID = "1.3.6.1.4.1.11.2.4.3.8.3.3";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_INSTANCE_NP_NPI_PAE_ID = "1.3.6.1.4.1.11.2.4.3.8.3.3.0";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_NP_PORT_NUM_PORTS = "1.3.6.1.4.1.11.2.4.3.13.1";

        /// <summary>
        /// Used by Jetdirect Manager
        /// </summary>
        internal const string OID_INSTANCE_NP_PORT_NUM_PORTS = "1.3.6.1.4.1.11.2.4.3.13.1.0";

        /// <summary>
        /// Jetdirect Manager utility
        /// </summary>
        internal const string OID_PRINTER_FIRM_VER = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.6";

        /// <summary>
        /// Jetdirect Manager utility
        /// </summary>
        internal const string OID_INSTANCE_PRINTER_FIRM_VER = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.6.0";

        /// <summary>
        /// Jetdirect manager utility
        /// </summary>
        internal const string OID_NP_IPX_SAP_INFO = "1.3.6.1.4.1.11.2.4.3.10.7";

        /// <summary>
        /// Jetdirect manager utility
        /// </summary>
        internal const string OID_INSTANCE_NP_IPX_SAP_INFO = "1.3.6.1.4.1.11.2.4.3.10.7.0";

        /// <summary>
        /// Jetdirect manager utility
        /// </summary>
        internal const string OID_NP_IPX_RCFG_ADDR = "1.3.6.1.4.1.11.2.4.3.10.13";

        /// <summary>
        /// Jetdirect manager utility
        /// </summary>
        internal const string OID_INSTANCE_NP_IPX_RCFG_ADDR = "1.3.6.1.4.1.11.2.4.3.10.13.0";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_JETDIRECT_MODEL = "1.3.6.1.4.1.11.2.4.3.1.10";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_INSTANCE_JETDIRECT_MODEL = "1.3.6.1.4.1.11.2.4.3.1.10.0";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_CANON_NIC_MODEL = "1.3.6.1.4.1.1602.1.3.1.1.1.1";

        /// <summary>
        /// Jetdirect manager utility
        /// </summary>
        internal const string OID_JETDIRECT_CODE = "1.3.6.1.4.1.11.2.4.3.10.6";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_INSTANCE_JETDIRECT_CODE = "1.3.6.1.4.1.11.2.4.3.10.6.0";

        /// <summary>
        /// used by manager 
        /// </summary>
        internal const string OID_NP_NPI_PAE_APPLETALK_ID = "1.3.6.1.4.1.11.2.4.3.8.3.5";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_INSTANCE_NP_NPI_PAE_APPLETALK_ID = "1.3.6.1.4.1.11.2.4.3.8.3.3.0";

        /// <summary>
        /// Used by the Jetdirect manager utility class
        /// </summary>
        internal const string OID_MODEL_NUM = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.1";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_SERIAL_NUM = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.3";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_STD_MIB_SERIAL_NUM = "1.3.6.1.2.1.43.5.1.1.17";

        /// <summary>
        /// used by Brother manager
        /// </summary>
        internal const string OID_BROTHER_SERIAL_NUM = "1.3.6.1.4.1.2435.2.3.9.4.2.1.5.5.1";

        /// <summary>
        /// used by Canon manager
        /// </summary>
        internal const string OID_CANON_SERIAL_NUM = "1.3.6.1.4.1.1602.1.2.1.4";

        /// <summary>
        /// used by Lexmark manager
        /// </summary>
        internal const string OID_LEXMARK_SERIAL_NUM = "1.3.6.1.4.1.641.2.1.2.1.6";

        /// <summary>
        /// used by Okidata manager
        /// </summary>
        internal const string OID_OKIDATA_SERIAL_NUM = "1.3.6.1.4.1.2001.1.1.1.1.11.1.10.45";

        /// <summary>
        /// used by Panasonic manager
        /// </summary>
        internal const string OID_PANASONIC_SERIAL_NUM = "1.3.6.1.4.1.258.405.1.1.1.5";

        /// <summary>
        /// used by Ricoh manager
        /// </summary>
        internal const string OID_RICOH_SERIAL_NUM = "1.3.6.1.4.1.367.3.2.1.2.1.4";

        /// <summary>
        /// used by Samsung manager
        /// </summary>
        internal const string OID_SAMSUNG_SERIAL_NUM = "1.3.6.1.4.1.236.11.5.1.1.1.4";

        /// <summary>
        /// used by Toshiba manager
        /// </summary>
        internal const string OID_TOSHIBA_SERIAL_NUM = "1.3.6.1.4.1.1129.2.3.50.1.2.4.1.28.1";

        /// <summary>
        /// used by Xerox manager
        /// </summary>
        internal const string OID_XEROX_SERIAL_NUM = "1.3.6.1.4.1.253.8.53.3.2.1.3";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_DOWNLOAD_IMAGE = "1.3.6.1.4.1.11.2.14.11.1.3.1.1.12";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_DOWNLOAD_ERROR_STATUS = "1.3.6.1.4.1.11.2.14.11.1.3.1.1.8.1";

        /// <summary>
        /// used by manager
        /// </summary>
        internal const string OID_DOWNLOAD_ERROR_TEXT = "1.3.6.1.4.1.11.2.14.11.1.3.1.1.9.1";

        /// <summary>
        /// Used by manager utility
        /// </summary>
        internal const string OID_HP_CANON_COBRAND = "1.3.6.1.4.1.1602.1.1.1.1";

        /// <summary>
        /// Used by manager utility
        /// </summary>
        internal const string OID_MODEL_NAME = "1.3.6.1.4.1.11.2.3.9.4.2.1.1.3.2";

        internal const string OID_NP_CTL_SNMP_VERSION_ACCESS = "1.3.6.1.4.1.11.2.4.3.7.27";//used to determine SNMPv3 support on device
        #endregion //constants


        #region static opject oid collections
        /// <summary>
        /// describe list of general device info OIDs
        /// </summary>
        /// <returns></returns>
        private static StringCollection oidCollectionDeviceList = null;
        
        /// <summary>
        /// returns the collection OIDS containing general device info
        /// </summary>
        /// <returns></returns>
        public static StringCollection GetOidCollectionDevice()
        {
            lock (lockObject)
            {
                if (oidCollectionDeviceList == null)
                {
                    oidCollectionDeviceList = new StringCollection();
                    // add OIDs to collection
                    oidCollectionDeviceList.Add(OID_SYS_DESCR);
                    oidCollectionDeviceList.Add(OID_SYS_UPTIME);
                    oidCollectionDeviceList.Add(OID_SYS_NAME);
                    oidCollectionDeviceList.Add(OID_IF_PHYS_ADDRESS);
                    oidCollectionDeviceList.Add(OID_IP_AD_ENT_ADDR);
                    oidCollectionDeviceList.Add(OID_RES_MIB_ID);
                    oidCollectionDeviceList.Add(OID_GD_STATUS_ID);
                    oidCollectionDeviceList.Add(OID_NP_NPI_PAE_CLASS);
                    oidCollectionDeviceList.Add(OID_NP_NPI_PAE_ID);
                    oidCollectionDeviceList.Add(OID_NP_PORT_NUM_PORTS);
                    oidCollectionDeviceList.Add(OID_PRINTER_FIRM_VER);
                    oidCollectionDeviceList.Add(OID_JETDIRECT_MODEL);
                    oidCollectionDeviceList.Add(OID_JETDIRECT_CODE);
                    oidCollectionDeviceList.Add(TREE_STD_PRINTER_MIB);
                    oidCollectionDeviceList.Add(OID_MODEL_NUM);
                    oidCollectionDeviceList.Add(OID_SERIAL_NUM);
                    oidCollectionDeviceList.Add(Oid.OID_STD_MIB_SERIAL_NUM);
                    oidCollectionDeviceList.Add(OID_SCANNER_SCN_MODEL);
                    oidCollectionDeviceList.Add(OID_NP_CTL_SNMP_VERSION_ACCESS);
                    oidCollectionDeviceList.Add(OID_MODEL_NAME);
                }
            }
            return oidCollectionDeviceList;
        }

        private static StringCollection proprietarySerialNumberOidsList = null;
        public static StringCollection GetProprietarySerialNumberOids()
        {
            lock (lockObject)
            {
                if (proprietarySerialNumberOidsList == null)
                {
                    proprietarySerialNumberOidsList = new StringCollection();
                    proprietarySerialNumberOidsList.Add(OID_BROTHER_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_CANON_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_LEXMARK_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_OKIDATA_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_PANASONIC_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_RICOH_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_SAMSUNG_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_TOSHIBA_SERIAL_NUM);
                    proprietarySerialNumberOidsList.Add(OID_XEROX_SERIAL_NUM);
                }
            }
            return proprietarySerialNumberOidsList;
        }

        private static StringCollection oidCollectionHwAddrList = null;

        private static object lockObject = new object();

        public static StringCollection GetOidCollectionHwAddr()
        {
            lock (lockObject)
            {
                if (oidCollectionHwAddrList == null)
                {
                    oidCollectionHwAddrList = new StringCollection();
                    oidCollectionHwAddrList.Add(OID_IF_PHYS_ADDRESS);
                    for (int i = 1; i <= 10; i++)
                    {
                        oidCollectionHwAddrList.Add(Oid.OID_IF_PHYS_ADDRESS + "." + i.ToString());
                    }
                }
            }
            return oidCollectionHwAddrList;
        }

        public static StringCollection GetProprietaryNicModelOids()
        {
            StringCollection col = new StringCollection();
            col.Add(OID_CANON_NIC_MODEL);
            return col;
        }
        #endregion //static object oid collections

    }
}
