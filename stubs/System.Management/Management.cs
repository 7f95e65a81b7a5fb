// Stand-in for WMI (System.Management), a Windows service that Mono does not implement.
// It answers Win32_DiskDrive and Win32_Processor with what Linux shows of this machine
// (/sys/block, /proc/cpuinfo); a value it cannot read is left out.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
	/// <summary>
	/// Query for all objects of one WMI class
	/// </summary>
	public class SelectQuery
	{
		public string ClassName;

		public SelectQuery(string className)
		{
			ClassName=className;
		}
	}

	/// <summary>
	/// One WMI object: its properties by name, null when not read
	/// </summary>
	public class ManagementObject
	{
		internal Dictionary<string,object> Properties=new Dictionary<string,object>();

		public object this[string propertyName]
		{
			get
			{
				object value;
				Properties.TryGetValue(propertyName,out value);
				return value;
			}
		}
	}

	/// <summary>
	/// Finds the objects of a query's class
	/// </summary>
	public class ManagementObjectSearcher
	{
		SelectQuery query;

		public ManagementObjectSearcher(SelectQuery query)
		{
			this.query=query;
		}

		/// <summary>
		/// Reads a file's first line, null when it cannot be read
		/// </summary>
		static string read(string path)
		{
			return File.Exists(path)?File.ReadAllText(path).Trim():null;
		}

		/// <summary>
		/// Returns the objects of the query's class
		/// </summary>
		/// <returns></returns>
		public List<ManagementObject> Get()
		{
			List<ManagementObject> found=new List<ManagementObject>();
			if (query.ClassName=="Win32_DiskDrive")
			{
				// Physical disks are the block devices with a device behind them
				string[] disks=Directory.GetDirectories("/sys/block");
				Array.Sort(disks);
				foreach (string disk in disks)
				{
					if (!Directory.Exists(Path.Combine(disk,"device"))) continue;
					ManagementObject drive=new ManagementObject();
					drive.Properties["Index"]=found.Count;
					drive.Properties["BytesPerSector"]=read(Path.Combine(disk,"queue/hw_sector_size"));
					drive.Properties["Manufacturer"]=read(Path.Combine(disk,"device/vendor"));
					drive.Properties["Size"]=long.Parse(read(Path.Combine(disk,"size")))*512;
					found.Add(drive);
				}
			}
			else if (query.ClassName=="Win32_Processor")
			{
				// One processor for each physical id of /proc/cpuinfo
				List<string> ids=new List<string>();
				foreach (string block in File.ReadAllText("/proc/cpuinfo").Split(new string[]{"\n\n"},StringSplitOptions.RemoveEmptyEntries))
				{
					Dictionary<string,string> info=new Dictionary<string,string>();
					foreach (string line in block.Split('\n'))
					{
						int n=line.IndexOf(':');
						if (n>0) info[line.Substring(0,n).Trim()]=line.Substring(n+1).Trim();
					}
					string id;
					info.TryGetValue("physical id",out id);
					if (ids.Contains(id+"")) continue;
					ids.Add(id+"");
					ManagementObject processor=new ManagementObject();
					string family;
					if (info.TryGetValue("cpu family",out family)) processor.Properties["Family"]=family;
					string maxKHz=read("/sys/devices/system/cpu/cpu"+info["processor"]+"/cpufreq/cpuinfo_max_freq");
					if (maxKHz!=null) processor.Properties["MaxClockSpeed"]=long.Parse(maxKHz)/1000;
					found.Add(processor);
				}
			}
			return found;
		}
	}
}
