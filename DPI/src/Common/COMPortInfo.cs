/*
 * Lists the local machine's serial ports by running a WMI query over Plug and Play devices through
 * options and a scope built by ProcessConnection. Each device whose caption contains a COM marker,
 * or else the text "USB-8486", becomes a COMPortInfo holding its caption, identifiers and a short
 * port label.
 */
using System.Collections.Generic;
using System.Management;

namespace SOLRELIO.Common
{
	public class COMPortInfo
	{
		#region Public Properties
		public string Name { get; set; }
		public string Description { get; set; }
		public string DeviceID { get; set; }
		public string PNPDeviceID { get; set; }
		public string Comport { get; set; }
		#endregion

		public static List<COMPortInfo> GetCOMPortsInfo()
		{
			List<COMPortInfo> item = new List<COMPortInfo>();
			ConnectionOptions connectionOptions = ProcessConnection.ProcessConnectionOptions();
			ManagementScope connectionScope = ProcessConnection.ConnectionScope(System.Environment.MachineName, connectionOptions, @"\root\CIMV2");
			// A ConfigManagerErrorCode of zero keeps only devices that report no configuration
			// error.
			ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
			ManagementObjectSearcher comPortSearcher = new ManagementObjectSearcher(connectionScope, objectQuery);

			// The using block disposes the searcher once the results have been walked.
			using(comPortSearcher)
			{
				string caption = string.Empty;
				foreach(ManagementObject obj in comPortSearcher.Get())
				{
					if(obj != null)
					{
						object captionObj = obj["Caption"];
						if(captionObj != null)
						{
							caption = captionObj.ToString();
							if(caption.Contains("(COM"))
							{
								COMPortInfo info = new COMPortInfo();
								// LastIndexOf takes the final "(COM" in the caption, and stripping
								// the parentheses leaves the bare name: "USB Serial Port (COM3)"
								// gives "(COM3)" and then "COM3".
								info.Comport = caption.Substring(caption.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty);
								info.Description = caption;
								info.DeviceID = obj["DeviceID"].ToString();
								info.Name = obj["Name"].ToString();
								info.PNPDeviceID = obj["PNPDeviceID"].ToString();
								item.Add(info);
							}
							else if(caption.Contains("USB-8486"))
							{
								COMPortInfo info = new COMPortInfo();
								info.Comport = "NI-FBus";
								info.Description = caption;
								info.DeviceID = obj["DeviceID"].ToString();
								info.Name = obj["Name"].ToString();
								info.PNPDeviceID = obj["PNPDeviceID"].ToString();
								item.Add(info);
							}
						}
					}
				}
			}
			return item;
		}
	}
}
