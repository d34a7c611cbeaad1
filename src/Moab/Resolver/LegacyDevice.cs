/*
 * Maps numeric legacy device IDs and two-character network card codes to model names, and picks a
 * manufacturer name from a free-text device description. Two static Hashtables are filled once in
 * the static constructor, before any static method runs, and are only read afterwards.
 * TranslateDeviceID and TranslateJetdirectCode are plain table lookups that return null for bad
 * input or a missing key. GetManufacturer does not use the tables: it tests the description
 * against a fixed chain of substrings and returns the name of the first matching Manufacturer
 * member, or null.
 */
using System;
using System.Collections;


namespace IXVEVO.Imaging.Wjp.Moab.Resolver
{
	public class LegacyDevice
	{
		/// <summary>
		/// Keys are boxed ints and values are model names; lookups match the int by value, so 10003
		/// finds the entry added as 10003.
		/// </summary>
		private static Hashtable LegacyDeviceHash;
		/// <summary>
		/// Keys are two-character strings compared case-sensitively, so "8a" does not find "8A";
		/// several codes share one model, e.g. "8F", "C0" and "CE" all give J2550A.
		/// </summary>
		private static Hashtable JetdirectModelHash;

		/// <summary>
		/// Hashtable.Add throws on a duplicate key, and any exception here makes every later use of
		/// the class fail with a TypeInitializationException, so each new entry needs a key not
		/// already present. The capacity of 100 is only a starting size; the tables grow if more
		/// entries are added.
		/// </summary>
		static LegacyDevice() 
		{
			LegacyDeviceHash = new Hashtable(100);
			JetdirectModelHash = new Hashtable(100);

			LegacyDeviceHash.Add(10003,"HP LaserJet IIP");
			LegacyDeviceHash.Add(10000,"HP LaserJet II/III");
			LegacyDeviceHash.Add(10001,"HP LaserJet II");
			LegacyDeviceHash.Add(10002,"HP LaserJet IID");
			LegacyDeviceHash.Add(10006,"HP LaserJet IIIP");
			LegacyDeviceHash.Add(10004,"HP LaserJet III");
			LegacyDeviceHash.Add(10005,"HP LaserJet IIID");
			LegacyDeviceHash.Add(1,"HP LaserJet IIISi");
			LegacyDeviceHash.Add(10007,"HP LaserJet 4L/4ML");
			LegacyDeviceHash.Add(10016,"HP LaserJet 4LJ/4MLJ Pro");
			LegacyDeviceHash.Add(10015,"HP LaserJet 4LC/4MLC");
			LegacyDeviceHash.Add(10009,"HP LaserJet 4P/4MP");
			LegacyDeviceHash.Add(10012,"HP LaserJet 4PJ");
			LegacyDeviceHash.Add(3,"HP LaserJet 4/4M");
			LegacyDeviceHash.Add(10,"HP LaserJet 4/4M Plus");
			LegacyDeviceHash.Add(5,"HP LaserJet 4Si");
			LegacyDeviceHash.Add(10014,"HP LaserJet 5L");
			LegacyDeviceHash.Add(10013,"HP LaserJet 5P/5MP");
			LegacyDeviceHash.Add(10037,"HP LaserJet 6L");
			LegacyDeviceHash.Add(6,"HP PaintJet XL300");
			LegacyDeviceHash.Add(2,"HP Color LaserJet");
			LegacyDeviceHash.Add(16,"HP Color LaserJet 5/5M");
			LegacyDeviceHash.Add(4,"HP DesignJet");
			LegacyDeviceHash.Add(10008,"HP DesignJet 200");
			LegacyDeviceHash.Add(10019,"HP DesignJet 220");
			LegacyDeviceHash.Add(10018,"HP DesignJet 230/230 (C4694A, C4694, C4695A, C4695)");
			LegacyDeviceHash.Add(10017,"HP DesignJet 250C/250C (C3190A, C3190, C3191A, C3191)");
			LegacyDeviceHash.Add(9,"HP DesignJet 600");
			LegacyDeviceHash.Add(8,"HP DesignJet 650C");
			LegacyDeviceHash.Add(10020,"HP DeskJet 500");
			LegacyDeviceHash.Add(10021,"HP DeskJet 500C");
			LegacyDeviceHash.Add(10022,"HP DeskJet 550");
			LegacyDeviceHash.Add(10023,"HP DeskJet 550C");
			LegacyDeviceHash.Add(10024,"HP DeskJet 520");
			LegacyDeviceHash.Add(10025,"HP DeskJet 520C");
			LegacyDeviceHash.Add(10026,"HP DeskJet 540");
			LegacyDeviceHash.Add(10027,"HP DeskJet 560");
			LegacyDeviceHash.Add(10028,"HP DeskJet 560C");
			LegacyDeviceHash.Add(10029,"HP DeskJet 600");
			LegacyDeviceHash.Add(10030,"HP DeskJet 660C");
			LegacyDeviceHash.Add(10031,"HP DeskJet 850C");
			LegacyDeviceHash.Add(10036,"HP DeskJet 680C");
			LegacyDeviceHash.Add(10033,"HP DeskJet 870C");
			LegacyDeviceHash.Add(7,"HP DeskJet 1200C");
			LegacyDeviceHash.Add(12,"HP LaserJet 4V4MV");
			LegacyDeviceHash.Add(14,"HP DeskJet 1600C/1600CM");
			LegacyDeviceHash.Add(11,"HP LaserJet 5Si/5Si MX");
			LegacyDeviceHash.Add(15,"HP LaserJet 5/5M");
			LegacyDeviceHash.Add(20,"HP DesignJet 750C/750C (C3195A)/750C (C3196A)");
			LegacyDeviceHash.Add(21,"HP DesignJet 755CM/755CM (C3198A)");
			LegacyDeviceHash.Add(9000,"HP CopyJet");
			LegacyDeviceHash.Add(13,"HP Gas Chromograph");
			LegacyDeviceHash.Add(11001,"Lexmark 4039 12R plus");
			LegacyDeviceHash.Add(11002,"Lexmark 4047 5E");
			LegacyDeviceHash.Add(11003,"Lexmark WinWriter 600");
			LegacyDeviceHash.Add(11004,"Lexmark Optra Lxi");
			// Add accepts a null value, so ID 0 is present but maps to nothing, and
			// TranslateDeviceID(0) returns null just like an unknown ID.
			LegacyDeviceHash.Add(0,null);

			// Each code is a single key; several different codes deliberately map to the same
			// model string, which Add allows because only keys must be unique.
			JetdirectModelHash.Add("01","C2059A");
			JetdirectModelHash.Add("02","C2059C");
			JetdirectModelHash.Add("03","C2071A");
			JetdirectModelHash.Add("04","C2071B");
			JetdirectModelHash.Add("05","C2071E");
			JetdirectModelHash.Add("06","J2337A");
			JetdirectModelHash.Add("80","J2371A");
			JetdirectModelHash.Add("81","J2372A");
			JetdirectModelHash.Add("82","J2373A");
			JetdirectModelHash.Add("83","J2381A");
			JetdirectModelHash.Add("84","J2382A");
			JetdirectModelHash.Add("85","J2383A");
			JetdirectModelHash.Add("86","J2364B");
			JetdirectModelHash.Add("87","J2364B");
			JetdirectModelHash.Add("88","J2365B");
			JetdirectModelHash.Add("89","J2362B");
			JetdirectModelHash.Add("8A","J2363B");
			JetdirectModelHash.Add("8B","J2424A");
			JetdirectModelHash.Add("8C","J2381B");
			JetdirectModelHash.Add("8D","J2382B");
			JetdirectModelHash.Add("8E","J2383B");
			JetdirectModelHash.Add("8F","J2550A");
			JetdirectModelHash.Add("8G","J2551A");
			JetdirectModelHash.Add("8H","J2552A");
			JetdirectModelHash.Add("8I","J2555A");
			JetdirectModelHash.Add("C0","J2550A");
			JetdirectModelHash.Add("C1","J2551A");
			JetdirectModelHash.Add("C2","J2552A");
			JetdirectModelHash.Add("C3","J2555A");
			JetdirectModelHash.Add("C4","J2593A");
			JetdirectModelHash.Add("C5","J2594A");
			JetdirectModelHash.Add("C6","J2591A");
			JetdirectModelHash.Add("C7","J2590A");
			JetdirectModelHash.Add("C8","J2381B");
			JetdirectModelHash.Add("C9","J2382B");
			JetdirectModelHash.Add("CA","J2383B");
			JetdirectModelHash.Add("CB","J2371A");
			JetdirectModelHash.Add("CC","J2372A");
			JetdirectModelHash.Add("CD","J2373A");
			JetdirectModelHash.Add("CE","J2550A");
			JetdirectModelHash.Add("CF","J2551A");
			JetdirectModelHash.Add("CG","J2552A");
			JetdirectModelHash.Add("CH","J2555A");
			JetdirectModelHash.Add("CI","C2071A");
			JetdirectModelHash.Add("CJ","C2071B");
			JetdirectModelHash.Add("CK","C2071E");
			JetdirectModelHash.Add("CL","J2381B");
			JetdirectModelHash.Add("CM","J2382B");
			JetdirectModelHash.Add("CN","J2383B");
			JetdirectModelHash.Add("CO","J2371A");
			JetdirectModelHash.Add("CP","J2372A");
			JetdirectModelHash.Add("CQ","J2373A");
			JetdirectModelHash.Add("CR","J2550B");
			JetdirectModelHash.Add("CS","J2551B");
			JetdirectModelHash.Add("CT","J2552B");
			JetdirectModelHash.Add("CU","J2555B");
			JetdirectModelHash.Add("CV","J2592A");
			JetdirectModelHash.Add("CW","J2556B");
			JetdirectModelHash.Add("CX","J3110A");
			JetdirectModelHash.Add("CY","J3111A");
			JetdirectModelHash.Add("CZ","J3112A");
			JetdirectModelHash.Add("D0","J3113A");
			JetdirectModelHash.Add("D1","J3263A");
			JetdirectModelHash.Add("D2","J3265A");
			JetdirectModelHash.Add("D4","J3258A");
			JetdirectModelHash.Add("D8","J4102A");
		}
		
		/// <summary>
		/// Negative IDs return null without touching the table. Otherwise the Hashtable indexer
		/// returns null for a missing key instead of throwing, so e.g. 10003 gives "HP LaserJet
		/// IIP", 0 and 99 both give null.
		/// </summary>
		public static string TranslateDeviceID(int deviceID) 
		{
			string name = null;

			if(deviceID < 0) 
			{
				return name;
			}
			Object objName = LegacyDeviceHash[deviceID];
			if (objName != null) 
			{
				name = objName.ToString();
			}
			return name;
		}

		/// <summary>
		/// The null check matters because the Hashtable indexer throws on a null key; an empty
		/// string simply returns null early. Example: "C4" gives "J2593A", "c4" gives null because
		/// matching is case-sensitive.
		/// </summary>
		public static string TranslateJetdirectCode(string code)
		{
			string name = null;
			if(code == null || code.Length == 0) 
			{
				return name;
			}
			Object objName = JetdirectModelHash[code];
			if (objName != null) 
			{
				name = objName.ToString();
			}
			return name;
		}
	 
		/// <summary>
		/// Checks run top to bottom and the first match wins, so their order settles texts that fit
		/// several rules: a description containing both "Windows" and "Linux" gives Microsoft, and
		/// "HP-UX" gives HP before the Linux test is reached. Most tests use case-sensitive
		/// IndexOf; only Tektronix, Canon, Xerox, Samsung, Kyocera, Ricoh and Konica are matched
		/// ignoring case. A null sysDescr goes to the else branch; a description matching nothing
		/// leaves the result null.
		/// </summary>
		public static string GetManufacturer(int deviceID, string sysDescr) 
		{
			string manuf = null;
		
			if (sysDescr != null)
			{
				// device -specific manufacturer detection
				// copyjet
				if (sysDescr.IndexOf("MDL:hp print server appliance;") > -1) 
				{
					// The copyjet marker includes the "MDL:" prefix and trailing semicolon, so it
					// is tested before the looser "hp print server appliance" check in the next
					// branch.
					manuf = Manufacturer.HP.ToString();
				} 
				// jetdirect
				else if (                
					sysDescr.IndexOf("JetSpool") > -1 ||
					sysDescr.IndexOf("JetDirect Print System") > -1 ||
					sysDescr.IndexOf("JetDirect 4000 Print Appliance") > -1 ||
					sysDescr.IndexOf("hp print server appliance") > -1 ||
					sysDescr.IndexOf("JetDirect 4200 Print Appliance") > -1 )
				{
					manuf = Manufacturer.HP.ToString();
				}
				else if (
					sysDescr.IndexOf("JETDIRECT") > -1 ||
					sysDescr.IndexOf("JETPS.NLM") > -1 ||
					(sysDescr.IndexOf("HP ") > -1 && sysDescr.IndexOf("MULTI-ENVIRONMENT") > -1) ||
					sysDescr.IndexOf("HP-NPI") > -1 )
				{
					// The MULTI-ENVIRONMENT case needs both "HP " with its trailing space and
					// "MULTI-ENVIRONMENT" somewhere in the text; either alone falls through to
					// later checks.
					manuf = Manufacturer.HP.ToString();
				}
				// wireless anything
				else if (
					sysDescr.IndexOf("HP wireless print server wp110") > -1 || 
					(sysDescr.IndexOf("wireless") > -1 && sysDescr.IndexOf(Manufacturer.HP.ToString()) > -1 && sysDescr.IndexOf("print server") > -1 )
					)
				{
					// The second alternative needs all three parts, and its middle part is the
					// text of the Manufacturer.HP member name, so renaming that member changes
					// what matches here.
					manuf = Manufacturer.HP.ToString();
				}
				// HP-UX
				else if (sysDescr.IndexOf("HP-UX") > -1 ||
					sysDescr.IndexOf("HP700/") > -1 || 
					sysDescr.IndexOf("HP3000 SERIES") > -1 ||
					sysDescr.IndexOf("Hewlett-Packard ENVIZEX") > -1 ||
					sysDescr.IndexOf("Hewlett-Packard 700/") > -1 ||
					sysDescr.IndexOf("9000/7") > -1 ||
					sysDescr.IndexOf("9000/8") > -1 ||
					sysDescr.IndexOf("hpux") > -1)
				{
					manuf = Manufacturer.HP.ToString();
				}
				// CDServer
				else if (sysDescr.IndexOf("HP ") > -1 && sysDescr.IndexOf("CD-ROM") > -1)
				{
					// "HP " and "CD-ROM" may appear in any order and position; this is reached
					// only when none of the earlier HP checks matched.
					manuf = Manufacturer.HP.ToString();
				}
				// ScanJet
				else if (sysDescr.IndexOf("ScanJet") > -1)
				{
					manuf = Manufacturer.HP.ToString();
				}
				// common OS types
				else if (
					sysDescr.IndexOf("Windows") > -1
					)
				{
					// Any text containing "Windows" ends here, so none of the later vendor or OS
					// checks ever see it.
					manuf = Manufacturer.Microsoft.ToString();
				}
				else if (
					sysDescr.IndexOf("NetWare") > -1
					)
				{
					manuf = Manufacturer.NetWare.ToString();
				}
				else if (
					sysDescr.IndexOf("Tektronix",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					// Ignoring case, "TEKTRONIX" or "tektronix" match as well as "Tektronix".
					manuf = Manufacturer.Tektronix.ToString();
				}
				else if (
					sysDescr.IndexOf("FastPort Network Print Server") > -1 ||
					sysDescr.IndexOf("FastPort II Model MIL") > -1
					)
				{
					manuf = Manufacturer.FastPort.ToString();
				}
				else if (
					sysDescr.IndexOf("Lexmark") > -1
					)
				{
					manuf = Manufacturer.Lexmark.ToString();
				}
				else if (
					sysDescr.IndexOf("IBM Network Printer") > -1
					)
				{
					// Only the exact phrase "IBM Network Printer" lands here; the AIX and RISC
					// System/6000 checks further down also give IBM.
					manuf = Manufacturer.IBM.ToString();
				}
				else if (
					sysDescr.IndexOf("Canon",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Canon.ToString();
				}
				else if (
					sysDescr.IndexOf("Xerox",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Xerox.ToString();
				}
				else if (
					sysDescr.IndexOf("Samsung",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Samsung.ToString();
				}
				else if (
					sysDescr.IndexOf("Kyocera",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Kyocera.ToString();
				}
				else if (
					sysDescr.IndexOf("Ricoh",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Ricoh.ToString();
				}
				else if (
					sysDescr.IndexOf("Konica",StringComparison.InvariantCultureIgnoreCase) > -1
					)
				{
					manuf = Manufacturer.Konica.ToString();
				}
				// SunOS
				else if (
					sysDescr.IndexOf("SunOS") > -1 ||
					sysDescr.IndexOf("Sun SNMP Agent") > -1 ||
					sysDescr.IndexOf("SPARCstation") > -1 ||
					sysDescr.IndexOf("Solaris") > -1
					)
				{
					manuf = Manufacturer.Sun.ToString();
				}
				// cisco
				else if (
					sysDescr.IndexOf("Cisco") > -1 && 
					sysDescr.IndexOf("Software") > -1
					)
				{
					// Both words are required, so a text naming Cisco without "Software" continues
					// down the chain.
					manuf = Manufacturer.Cisco.ToString();
				}
				// IBM
				else if (
					sysDescr.IndexOf("IBM RISC System/6000") > -1 ||
					sysDescr.IndexOf("Runtime AIX version") > -1
					)
				{
					manuf = Manufacturer.IBM.ToString();
				}
				// Linux
				else if (
					sysDescr.IndexOf("Linux") > -1
					)
				{
					// Reached only if no earlier rule fired, so e.g. a Linux-based printer whose
					// text also says "Lexmark" is reported as Lexmark.
					manuf = Manufacturer.Linux.ToString();
				}
				// Alpha
				else if (
					sysDescr.IndexOf("AlphaServer") > -1 ||
					sysDescr.IndexOf("AlphaStation") > -1 ||
					sysDescr.IndexOf("COMPAQ Professional Workstation") > -1
					)
				{
					manuf = Manufacturer.COMPAQ.ToString();
				}
				// LanProbe
				else if (
					sysDescr.IndexOf("HP LanProbe") > -1 ||
					sysDescr.IndexOf("HP Fast Ethernet LanProbe") > -1 ||
					(sysDescr.IndexOf("HP") > -1 && sysDescr.IndexOf("WanProbe") > -1) ||
					((sysDescr.IndexOf("Agilent") > -1 || sysDescr.IndexOf("HP") > -1) && sysDescr.IndexOf("LanProbe") > -1)
					)
				{
					// Unlike the earlier checks, "HP" here has no trailing space, so any text
					// containing those two letters together with "WanProbe" or "LanProbe"
					// qualifies.
					manuf = Manufacturer.HP.ToString();;
				}
				// ddhp
				else if (
					sysDescr.IndexOf("C3230A") > -1 ||
					sysDescr.IndexOf("C3232A") > -1 ||
					sysDescr.IndexOf("C3234A") > -1 ||
					sysDescr.IndexOf("C3262A") > -1 ||
					sysDescr.IndexOf("C3264A") > -1
					)
				{
					// These are plain part-number substrings; a text containing any one of them is
					// taken as HP.
					manuf = Manufacturer.HP.ToString();;
				}
				// SCO
				else if (
					sysDescr.IndexOf("SCO") > -1 
					)
				{
					// Case-sensitive match of the three capitals anywhere, e.g. "SCO OpenServer"
					// matches while "Cisco" does not; the more specific checks above run first.
					manuf = Manufacturer.SCO.ToString();;
				}
				// FreeBSD
				else if (
					sysDescr.IndexOf("FreeBSD") > -1 
					)
				{
					manuf = Manufacturer.FreeBSD.ToString();;
				}
				// VxWorks
				else if (
					sysDescr.IndexOf("VxWorks") > -1 
					)
				{
					manuf = Manufacturer.VxWorks.ToString();;
				}
				// Sniffer
				else if (
					sysDescr.IndexOf("Network General Sniffer") > -1
					)
				{
					manuf = Manufacturer.NetworkGeneralSniffer.ToString();;
				}	
				// Network Associates Sniffers
				else if (
					sysDescr.IndexOf("Network Associates") > -1
					)
				{
					manuf = Manufacturer.NetworkAssociates.ToString();;
				}
				// APC
				else if (
					sysDescr.IndexOf("APC Web/SNMP Management Card") > -1 ||
					sysDescr.IndexOf("APC MasterSwitch PDU") > -1 ||
					sysDescr.IndexOf("APC Embedded PowerNet SNMP Agent") > -1 ||
					(sysDescr.IndexOf("APC ") > -1 && sysDescr.IndexOf("SNMP") > -1) ||
					sysDescr.IndexOf("Powerware") > -1
					)
				{
					// "Powerware" is also reported as APC, as is any text with "APC " (trailing
					// space) together with "SNMP".
					manuf = Manufacturer.APC.ToString();;
				}
				// Macintosh
				else if (
					sysDescr.IndexOf("Macintosh") > -1 
					)
				{
					manuf = Manufacturer.Macintosh.ToString();;
				}
				// DD (HP NStor Tape) library
				else if (
					sysDescr.IndexOf("D6028A") > -1 
					)
				{
					manuf = Manufacturer.HP.ToString();;
				}
				// HipLIB
				else if (
					sysDescr.IndexOf("HP Tape Library Remote") > -1 
					)
				{
					manuf = Manufacturer.HP.ToString();;
				}
				// SureStore Optical Jukebox
				else if (
					sysDescr.IndexOf("Hewlett Packard SureStore Optical LAN Jukebox") > -1  ||
					(sysDescr.IndexOf("Optical") > -1 && sysDescr.IndexOf("Jukebox") > -1 && sysDescr.IndexOf("Hewlett Packard") > -1)
					)
				{
					// The second alternative needs all three phrases, so other Optical Jukebox
					// wording still resolves to HP when "Hewlett Packard" is present.
					manuf = Manufacturer.HP.ToString();;
				}
				// SureStore anything
				else if (
					sysDescr.IndexOf("HP SureStore") > -1
					)
				{
					// Last rule of the chain; if it fails too, manuf stays null.
					manuf = Manufacturer.HP.ToString();;
				}
			}
			// service pinger options
			else
			{
				if (deviceID == 17 && sysDescr != null)
				{
					// HP ENVIZEX
					manuf = Manufacturer.HP.ToString();
				}
			}	
			
			// Null when sysDescr was null or no substring rule matched.
			return manuf;
		}
	}
}
