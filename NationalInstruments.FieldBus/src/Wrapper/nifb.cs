/*
 * Wraps the native fieldbus library (nifb.dll) behind static methods that return the native status
 * code and hand back managed arrays, strings and structs. Each public method calls its private
 * P/Invoke twin, checks the code against E_OK, and copies the private fixed-layout "_t32" structs
 * into the managed types. Fixed-size character buffers become strings, either cut at the first NUL
 * or trimmed of trailing spaces and NULs. The list queries start from a fixed capacity. Where the
 * native call returns E_BUF_TOO_SMALL with a larger count, they allocate again and repeat the
 * call. Native memory handed back by the library is released with nifFreeObjectType,
 * nifFreeDeviceList or the C runtime free.
 */
using System;
using System.Runtime.InteropServices;

namespace NationalInstruments.FieldBus.Wrapper
{
	/// <summary>
	/// Holds only static members, and its constructor is private, so no instance is ever created.
	/// </summary>
	internal sealed class nifb
	{
		/// <summary>
		/// Native status code for success; every wrapper compares the returned int against it.
		/// </summary>
		private const int E_OK = 0;
		/// <summary>
		/// Native status code that the list wrappers treat as "capacity too small": by then the
		/// in/out count holds the needed size, so they allocate that many entries and call again.
		/// </summary>
		private const int E_BUF_TOO_SMALL = -7;

		//memory deallocation
		[DllImport("MSVCRT", EntryPoint="free")]
		private static extern void free ( IntPtr memblk );

		//raw 32 bit API import
		[DllImport("nifb.dll", EntryPoint="nifShutdownCM")]
		private static extern int nifShutdownCM32 (
			ref uint interval);

		/// <summary>
		/// windowStyle and interval are passed by reference, so the native side receives pointers
		/// to the wrapper's local copies.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifStartupCM")]
		private static extern int nifStartupCM32 (
			ref uint windowStyle,
			ref uint interval);

		/// <summary>
		/// AsAny lets the marshaller choose the native form of reserved from its runtime type.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifOpenSession")]
		private static extern int nifOpenSession32 (
			[MarshalAs(UnmanagedType.AsAny)] object reserved,
			out int ud);

		/// <summary>
		/// numInterfaces goes in as the capacity of info and comes back as the count the native
		/// side reports.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifGetInterfaceList")]
		private static extern int nifGetInterfaceList32 (
			int ud,
			ref short numInterfaces,
			[Out]nifInterfaceInfo_t32[] info);

		/// <summary>
		/// Marked [In] as well as [Out], so the char arrays allocated by the wrapper are marshalled
		/// in as the fixed-size buffers.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifGetInterfaceListEx")]
		private static extern int nifGetInterfaceListEx32 (
			int ud,
			ref short numInterfaces,
			[Out][In]nifInterfaceInfoEx_t32[] info);

		[DllImport("nifb.dll", EntryPoint="nifOpenLink")]
		private static extern int nifOpenLink32 (
			int desc,
			byte intfOrDevID,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			ushort linkID,
			out int outDesc);

		[DllImport("nifb.dll", EntryPoint="nifOpenPhysicalDevice")]
		private static extern int nifOpenPhysicalDevice32 (
			int ud,
			byte intfOrDevID,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			out int outDesc);

		[DllImport("nifb.dll", EntryPoint="nifOpenVfd")]
		private static extern int nifOpenVfd32 (
			int desc,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			out int outDesc);

		[DllImport("nifb.dll", EntryPoint="nifOpenBlock")]
		private static extern int nifOpenBlock32 (
			int desc,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			out int outDesc);

		[DllImport("nifb.dll", EntryPoint="nifClose")]
		private static extern int nifClose32 (
			int ud);

		[DllImport("nifb.dll", EntryPoint="nifGetObjectSize")]
		private static extern int nifGetObjectSize32 (
			int desc,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			out short length);

		/// <summary>
		/// length goes in as the capacity of buffer and comes back as the number of bytes read, so
		/// one call can never read more than 255 bytes.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifReadObject")]
		private static extern int nifReadObject32 (
			int ud,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[Out][In]byte[] buffer,
			ref byte length);

		/// <summary>
		/// SizeParamIndex=3 names the byte length parameter as the element count of buffer.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifWriteObject")]
		private static extern int nifWriteObject32 (
			int ud,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			[In,MarshalAs(UnmanagedType.LPArray,SizeParamIndex=3)] byte[] buffer,
			byte length);

		[DllImport("nifb.dll", EntryPoint="nifGetVFDList")]
		private static extern int nifGetVFDList32 (
			int desc,
			[Out]nifVFDInfo_t32[] info,
			ref ushort numBuffers);

		[DllImport("nifb.dll", EntryPoint="nifGetBlockList")]
		private static extern int nifGetBlockList32 (
			int desc,
			byte whichTypes,
			[Out]nifBlockInfo_t32[] info,
			ref ushort numBlocks);

		[DllImport("nifb.dll", EntryPoint="nifWaitTrend")]
		private static extern int nifWaitTrend32 (
			int desc,
			out nifTrendData_t32 trend);

		[DllImport("nifb.dll", EntryPoint="nifAcknowledgeAlarm")]
		private static extern int nifAcknowledgeAlarm32 (
			int ud,
			[MarshalAs(UnmanagedType.LPStr)] string name);
		
		[DllImport("nifb.dll", EntryPoint="nifWaitAlert")]
		private static extern int nifWaitAlert32 (
			int desc,
			out nifAlertData_t32 alert,
			byte priority);

		[DllImport("nifb.dll", EntryPoint="nifWaitAlert2")]
		private static extern int nifWaitAlert232 (
			int desc,
			out nifAlertData2_t32 alert,
			byte priority);

		[DllImport("nifb.dll", EntryPoint="nifGetObjectType")]
		private static extern int nifGetObjectType32 (
			int ud,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			out nifObjTypeList_t32 typeData);
		
		/// <summary>
		/// Takes the struct by reference so the native side can release the element block that
		/// allElems points to.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifFreeObjectType")]
		private static extern int nifFreeObjectType32 (
			ref nifObjTypeList_t32 typeData);

		[DllImport("nifb.dll", EntryPoint="nifGetObjectName")]
		private static extern int nifGetObjectName32 (
			int ud,
			[MarshalAs(UnmanagedType.LPStr)] string name,
			System.Text.StringBuilder outName);

		[DllImport("nifb.dll", EntryPoint="nifDownloadDomain")]
		private static extern int nifDownloadDomain32 (
			int ud,
			uint index,
			[MarshalAs(UnmanagedType.LPStr)] string fileName);

		[DllImport("nifb.dll", EntryPoint="nifGetDeviceList")]
		private static extern int nifGetDeviceList32 (
			int desc,
			[Out]nifDeviceInfo_t32[] devInfo,
			ref ushort numDevices,
			ref ushort revision);
		
		/// <summary>
		/// Receives the whole array and its count, and releases the native HSE data that the
		/// entries point to.
		/// </summary>
		[DllImport("nifb.dll", EntryPoint="nifFreeDeviceList")]
		private static extern int nifFreeDeviceList32 (
			nifDeviceInfo_t32[] devInfo,
			ushort numDevices);



		//conventional API definitions

		public static int nifShutdownCM(uint interval)
		{
			int err;
			// interval is the method's own copy of the argument, so whatever the native side
			// writes back never reaches the caller.
			err = nifShutdownCM32(ref interval);
			return err;
		}

		public static int nifStartupCM(uint windowStyle, uint interval)
		{
			int err;
			err = nifStartupCM32(ref windowStyle, ref interval);
			return err;
		}

		public static int nifOpenSession(object reserved, out int ud)
		{
			int err;
			err = nifOpenSession32(reserved, out ud);
			// A failed open returns a session handle of 0 instead of whatever the native call left
			// in ud.
			if(err != E_OK)
				ud = 0;
			return err;
		}

		public static int nifGetInterfaceList(int ud, out nifInterfaceInfo_t[] info)
		{
			int err;
			string deviceName;
			string interfaceName;
			
			// First attempt with room for 32 entries; the native call overwrites numInterfaces
			// with the count it has.
			short numInterfaces = 32;
			nifInterfaceInfo_t32[] info32 = new nifInterfaceInfo_t32[numInterfaces];
			err = nifGetInterfaceList32(ud, ref numInterfaces, info32);


			// The result array is sized from the count after the first call, so each path,
			// including failure, returns an array of that count with default entries.
			info = new nifInterfaceInfo_t[numInterfaces];
			for(int i = 0; i < numInterfaces; i++)
				info[i] = new nifInterfaceInfo_t();

			if(err == E_OK)
			{
				for(int i = 0; i < numInterfaces; i++)
				{
					// Each name is cut at its first NUL; this expects a NUL inside the array,
					// because Array.IndexOf returns -1 otherwise and the string constructor then
					// throws.
					deviceName = new string(info32[i].deviceID, 0, Array.IndexOf(info32[i].deviceID, '\0'));
					interfaceName = new string(info32[i].interfaceName, 0, Array.IndexOf(info32[i].interfaceName, '\0'));
					info[i].deviceID = deviceName;
					info[i].interfaceName = interfaceName;
				}
				return err;
			}

			// Example: with 40 interfaces the first call returns E_BUF_TOO_SMALL with
			// numInterfaces = 40, and the code below allocates 40 entries and asks again.
			if(err == E_BUF_TOO_SMALL)
			{
				// On this attempt each entry gets explicit 33- and 66-char buffers, matching the
				// SizeConst of the native struct.
				info32 = new nifInterfaceInfo_t32[numInterfaces];
				for(int i = 0; i < numInterfaces; i++)
				{
					info32[i].deviceID = new Char[33];
					info32[i].interfaceName = new Char[66];
				}

				// numInterfaces is passed again as the new capacity and may change once more on
				// return.
				err = nifGetInterfaceList32(ud, ref numInterfaces, info32);
				if(err != E_OK)
					return err;

				for(int i = 0; i < numInterfaces; i++)
				{
					deviceName = new string(info32[i].deviceID, 0, Array.IndexOf(info32[i].deviceID, '\0'));
					interfaceName = new string(info32[i].interfaceName, 0, Array.IndexOf(info32[i].interfaceName, '\0'));
					info[i].deviceID = deviceName;
					info[i].interfaceName = interfaceName;
				}
				return err;
			}

			return err;
		}

		public static int nifGetInterfaceListEx(int ud, out nifInterfaceInfoEx_t[] info)
		{
			int err;
			string deviceName;
			string interfaceName;
			short numInterfaces = 0;
			nifInterfaceInfoEx_t32[] info32;

			// Sizing query: a capacity of 0 with a one-element array, so the native side only has
			// to report how many interfaces exist in numInterfaces.
			info32 = new nifInterfaceInfoEx_t32[1];
			err = nifGetInterfaceListEx32(ud, ref numInterfaces, info32);

			// The status of the sizing query is not checked; the count it left behind alone
			// decides how many entries are allocated here.
			info32 = new nifInterfaceInfoEx_t32[numInterfaces];
			for(int i = 0; i < numInterfaces; i++)
			{
				info32[i].deviceID = new Char[33];
				info32[i].interfaceName = new Char[66];
			}

			// The managed array is created before the second call, so a failure still hands back
			// numInterfaces default entries.
			info = new nifInterfaceInfoEx_t[numInterfaces];
			for(int i = 0; i < numInterfaces; i++)
				info[i] = new nifInterfaceInfoEx_t();

			err = nifGetInterfaceListEx32(ud, ref numInterfaces, info32);
			if(err != E_OK)
				return err;

			for(int i = 0; i < numInterfaces; i++)
			{
				deviceName = new string(info32[i].deviceID, 0, Array.IndexOf(info32[i].deviceID, '\0'));
				interfaceName = new string(info32[i].interfaceName, 0, Array.IndexOf(info32[i].interfaceName, '\0'));
				info[i].deviceID = deviceName;
				info[i].interfaceName = interfaceName;
				// Maps the native integer type to the enum; any code not listed leaves type at its
				// default value.
				switch(info32[i].type)
				{
					case 2:
						info[i].type = nifInterfaceType_t.FFI_PCMCIA;
						break;
					case 4:
						info[i].type = nifInterfaceType_t.FFI_ENET;
						break;
					case 5:
						info[i].type = nifInterfaceType_t.FFI_HSEH1_LD;
						break;
					case 6:
						info[i].type = nifInterfaceType_t.FFI_PCI;
						break;
					case 7:
						info[i].type = nifInterfaceType_t.FFI_OFFLINE;
						break;
					case 8:
						info[i].type = nifInterfaceType_t.FFI_MAX;
						break;
				} 
				// reserved is copied through unchanged.
				info[i].reserved = info32[i].reserved;
			}
			return err;
		}

		public static int nifOpenLink(int desc, byte intfOrDevID, string name, ushort linkID, out int outDesc)
		{
			int err;
			err = nifOpenLink32(desc, intfOrDevID, name, linkID, out outDesc);
			// On failure the output descriptor is forced to 0; the three open wrappers below
			// follow the same rule.
			if(err != E_OK)
				outDesc = 0;
			return err;
		}

		public static int nifOpenPhysicalDevice(int ud, byte intfOrDevID, string name, out int outDesc)
		{
			int err;
			err = nifOpenPhysicalDevice32(ud, intfOrDevID, name, out outDesc);
			if(err != E_OK)
				outDesc = 0;
			return err;
		}

		public static int nifOpenVfd(int desc, string name, out int outDesc)
		{
			int err;
			err = nifOpenVfd32(desc, name, out outDesc);
			if(err != E_OK)
				outDesc = 0;
			return err;
		}

		public static int nifOpenBlock(int desc, string name, out int outDesc)
		{
			int err;
			err = nifOpenBlock32(desc, name, out outDesc);
			if(err != E_OK)
				outDesc = 0;
			return err;
		}

		public static int nifClose(int ud)
		{
			int err;
			err = nifClose32(ud);
			return err;
		}

		public static int nifGetObjectSize(int desc, string name, out short length)
		{
			int err;
			err = nifGetObjectSize32(desc, name, out length);
			return err;
		}
		
		public static int nifReadObject(int desc, string name, out byte[] buffer)
		{
			int err;
			// One 128-byte buffer is the only attempt; there is no retry when an object is larger.
			byte length = 128;

			byte[] buffer32 = new Byte[length];
			// The native side writes the object into buffer32 and replaces length with the number
			// of bytes it wrote.
			err = nifReadObject32(desc, name, buffer32, ref length);
			
			// The caller gets exactly length bytes; for example, a reported 6 gives a 6-byte array
			// with buffer32[0..5]. This copy runs whatever status came back.
			buffer = new Byte[length];
			for(int i = 0; i < length; i++)
				buffer[i] = buffer32[i];

			return err;
		}

		public static int nifWriteObject(int desc, string name, byte[] buffer)
		{
			int err;
			int length;
			length = buffer.Length;
			// The length is narrowed to a byte, which keeps only its low 8 bits; a 300-byte buffer
			// would pass 44.
			err = nifWriteObject32(desc, name, buffer, (byte)length);
			return err;
		}

		public static int nifGetVFDList(int desc, out nifVFDInfo_t[] info)
		{
			int err;
			string vfdTag;
			string vendor;
			string model;
			string revision;
			// Fixed capacity of 4 entries with no retry path; numBuffers comes back as the count
			// the native side reports.
			ushort numBuffers = 4;
			
			nifVFDInfo_t32[] info32 = new nifVFDInfo_t32[numBuffers];

			err = nifGetVFDList32(desc, info32, ref numBuffers);
			// The output array has numBuffers default entries even when the call fails.
			info = new nifVFDInfo_t[numBuffers];
			for(int i = 0; i < numBuffers; i++)
				info[i] = new nifVFDInfo_t();

			if(err != E_OK) 
				return err;
			
			// The four text fields are cut at their first NUL and the counters are copied one to
			// one.
			for(int i = 0; i < numBuffers; i++)
			{
				vfdTag = new String(info32[i].vfdTag, 0, Array.IndexOf(info32[i].vfdTag, '\0'));
				vendor = new String(info32[i].vendor, 0, Array.IndexOf(info32[i].vendor, '\0'));
				model = new String(info32[i].model, 0, Array.IndexOf(info32[i].model, '\0'));
				revision = new String(info32[i].revision, 0, Array.IndexOf(info32[i].revision, '\0'));

				info[i].vfdTag = vfdTag;
				info[i].vendor = vendor;
				info[i].model = model;
				info[i].revision = revision;
				info[i].ODVersion = info32[i].ODVersion;
				info[i].numTransducerBlocks = info32[i].numTransducerBlocks;
				info[i].numFunctionBlocks = info32[i].numFunctionBlocks;
				info[i].numActionObjects = info32[i].numActionObjects;
				info[i].numLinkObjects = info32[i].numLinkObjects;
				info[i].numAlertObjects = info32[i].numAlertObjects;
				info[i].numTrendObjects = info32[i].numTrendObjects;
				info[i].numDomainObjects = info32[i].numDomainObjects;
				info[i].totalObjects = info32[i].totalObjects;
				info[i].flags = info32[i].flags;
			}
			return err;
		}

		public static int nifGetBlockList(int desc, byte whichTypes, out nifBlockInfo_t[] info)
		{
			int err;
			string fbTag;
			// First attempt with room for 32 blocks; on E_BUF_TOO_SMALL the native side leaves the
			// needed count in numBlocks.
			ushort numBlocks = 32;

			nifBlockInfo_t32[] info32 = new nifBlockInfo_t32[numBlocks];
			info32 = new nifBlockInfo_t32[numBlocks];
			for(int i = 0; i < numBlocks; i++)
			{
				// Each tag buffer is allocated to the 33-char SizeConst before the call.
				info32[i].fbTag = new Char[33];
			}

			// whichTypes is passed through untouched; its meaning is up to the native library.
			err = nifGetBlockList32(desc, whichTypes, info32, ref numBlocks);

			// Sized from the count after the first call, so on failure the caller still gets
			// numBlocks default entries.
			info = new nifBlockInfo_t[numBlocks];
			for(int i = 0; i < numBlocks; i++)
				info[i] = new nifBlockInfo_t();

			if(err == E_OK)
			{
				for(int i = 0; i < numBlocks; i++)
				{
					fbTag = new string(info32[i].fbTag, 0, Array.IndexOf(info32[i].fbTag, '\0'));
					info[i].fbTag = fbTag;
					info[i].startIndex = info32[i].startIndex;
					info[i].ddName = info32[i].ddName;
					info[i].ddItem = info32[i].ddItem;
					info[i].ddRev = info32[i].ddRev;
					info[i].profile = info32[i].profile;
					info[i].profileRev = info32[i].profileRev;
					info[i].executionTime = info32[i].executionTime;
					info[i].periodExecution = info32[i].periodExecution;
					info[i].numParams = info32[i].numParams;
					info[i].nextFb = info32[i].nextFb;
					info[i].startViewIndex = info32[i].startViewIndex;
					info[i].numView3 = info32[i].numView3;
					info[i].numView4 = info32[i].numView4;
					info[i].ordNum = info32[i].ordNum;
					info[i].blockType = info32[i].blockType;
				}
				return err;
			}

			// Retry path: new arrays sized to the reported count, then the same field-by-field
			// copy as the success path.
			if(err == E_BUF_TOO_SMALL)
			{
				info32 = new nifBlockInfo_t32[numBlocks];
				for(int i = 0; i < numBlocks; i++)
				{
					info32[i].fbTag = new Char[33];
				}

				// numBlocks is the capacity again and may be updated once more.
				err = nifGetBlockList32(desc, whichTypes, info32, ref numBlocks);
				if(err != E_OK) 
					return err;

				for(int i = 0; i < numBlocks; i++)
				{
					fbTag = new string(info32[i].fbTag, 0, Array.IndexOf(info32[i].fbTag, '\0'));
					info[i].fbTag = fbTag;
					info[i].startIndex = info32[i].startIndex;
					info[i].ddName = info32[i].ddName;
					info[i].ddItem = info32[i].ddItem;
					info[i].ddRev = info32[i].ddRev;
					info[i].profile = info32[i].profile;
					info[i].profileRev = info32[i].profileRev;
					info[i].executionTime = info32[i].executionTime;
					info[i].periodExecution = info32[i].periodExecution;
					info[i].numParams = info32[i].numParams;
					info[i].nextFb = info32[i].nextFb;
					info[i].startViewIndex = info32[i].startViewIndex;
					info[i].numView3 = info32[i].numView3;
					info[i].numView4 = info32[i].numView4;
					info[i].ordNum = info32[i].ordNum;
					info[i].blockType = info32[i].blockType;
				}
				return err;
			}

			return err;
		}

		public static int nifWaitTrend(int desc, out nifTrendData_t trend)
		{
			int err;
			nifTrendData_t32 trend32;
			// Blocks until the native side delivers a trend record or reports an error.
			err = nifWaitTrend32(desc, out trend32);

			// Created before the status check, so the caller gets a default record on failure.
			trend = new nifTrendData_t();
			
			if(err != E_OK) 
				return err;

			trend.trendType = trend32.trendType;
			// trendType chooses how the 64 raw bytes of trendData are read. Types 0, 1 and 2 are
			// copied below, and any other type leaves trend.trendData at its default.
			if(trend.trendType == 0)
			{
				float[] trend0 = new float[16];
				// Sized to 16 floats of 4 bytes, 64 bytes in all, which equals the SizeConst of
				// trendData_t32.memory.
				IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(trend0[0]) * 16);
				// The struct is written into unmanaged memory so that its raw bytes can be read
				// back as another element type; false skips freeing old contents, since the block
				// is fresh.
				Marshal.StructureToPtr(trend32.trendData, buffer, false);
				Marshal.Copy(buffer, trend.trendData.f, 0, 16);
				Marshal.FreeCoTaskMem(buffer);
			}
			// Same round trip through unmanaged memory, but the buffer is sized from the struct
			// itself and 16 elements are read into d.
			if(trend.trendType == 1)
			{
				IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(trend32.trendData));
				Marshal.StructureToPtr(trend32.trendData, buffer, false);
				Marshal.Copy(buffer, trend.trendData.d, 0, 16);
				Marshal.FreeCoTaskMem(buffer);
			}
			// 32 elements are read into bs from the same 64-byte block.
			if(trend.trendType == 2)
			{
				IntPtr buffer = Marshal.AllocCoTaskMem(Marshal.SizeOf(trend32.trendData));
				Marshal.StructureToPtr(trend32.trendData, buffer, false);
				Marshal.Copy(buffer, trend.trendData.bs, 0, 32);
				Marshal.FreeCoTaskMem(buffer);
			}

			// Trims trailing spaces: the native tag is space-padded, not NUL-terminated, so
			// IndexOf('\0') cannot be used here. The loop walks back from the last char while
			// spaces or NULs continue; length ends as the index of the last char kept, so
			// length + 1 is the trimmed count.
			int length = trend32.deviceTag.Length - 1;
			while (length >= 0 && (trend32.deviceTag[length] == ' ' || trend32.deviceTag[length] == '\0'))
				length--;
			String deviceTag;
			deviceTag = new string(trend32.deviceTag, 0, length + 1);
			trend.deviceTag = deviceTag;

			// Same trim as for deviceTag. Example: a tag made only of spaces and NULs ends with
			// length = -1 and becomes an empty string.
			length = trend32.blockTag.Length - 1;
			while (length >= 0 && (trend32.blockTag[length] == ' ' || trend32.blockTag[length] == '\0'))
				length--;
			String blockTag;
			blockTag = new string(trend32.blockTag, 0, length + 1);
			trend.blockTag = blockTag;

			length = trend32.paramName.Length - 1;
			while (length >= 0 && (trend32.paramName[length] == ' ' || trend32.paramName[length] == '\0'))
				length--;
			String paramName;
			paramName = new string(trend32.paramName, 0, length + 1);
			trend.paramName = paramName;

			trend.sampleType = trend32.sampleType;
			trend.sampleInterval = trend32.sampleInterval;
			// Copies into trend.status, so that array must already exist with at least 16
			// elements.
			trend32.status.CopyTo(trend.status, 0);
			// The two halves of the timestamp are copied separately.
			trend.lastUpdate.lower = trend32.lastUpdate.lower;
			trend.lastUpdate.upper = trend32.lastUpdate.upper;

			return err;
		}
		
		public static int nifAcknowledgeAlarm(int ud, string name)
		{
			int err;
			err = nifAcknowledgeAlarm32(ud, name);
			return err;
		}

		public static int nifWaitAlert(int desc, out nifAlertData_t alert, byte priority)
		{
			int err;
			alert = new nifAlertData_t();
			nifAlertData_t32 alert32;
			// priority is passed straight to the native wait.
			err = nifWaitAlert32(desc, out alert32, priority);
			// On failure the caller gets the default alert created above.
			if(err != E_OK)
				return err;

			alert.alertType = alert32.alertType;

			// deviceTag is trimmed of trailing spaces and NULs, while the next two fields are cut
			// at their first NUL and so need a NUL inside their 33 chars.
			int length = alert32.deviceTag.Length - 1;
			while (length >= 0 && (alert32.deviceTag[length] == ' ' || alert32.deviceTag[length] == '\0'))
				length--;
			String deviceTag;
			deviceTag = new string(alert32.deviceTag, 0, length + 1);
			alert.deviceTag = deviceTag;

			String blockTag;
			blockTag = new string(alert32.blockTag, 0, Array.IndexOf(alert32.blockTag, '\0'));
			alert.blockTag = blockTag;

			String alarmName;
			alarmName = new string(alert32.alarmOrEventName, 0, Array.IndexOf(alert32.alarmOrEventName, '\0'));
			alert.alarmOrEventName = alarmName;

			alert.alertKey = alert32.alertKey;
			alert.standardType = alert32.standardType;
			alert.mfrType = alert32.mfrType;
			alert.messageType = alert32.messageType;
			alert.priority= alert32.priority;
			alert.timeStamp.lower= alert32.timeStamp.lower;
			alert.timeStamp.upper= alert32.timeStamp.upper;
			alert.subCode= alert32.subCode;
			alert.unitIndex= alert32.unitIndex;
			// alertType picks the single union member worth copying: 0 float alarm data, 1
			// discrete alarm data, 2 a relative index; other types leave alertData at its default.
			if(alert.alertType == 0)
			{
				alert.alertData.floatAlarmData = alert32.alertData.floatAlarmData;
			}
			if(alert.alertType == 1)
			{
				alert.alertData.discreteAlarmData = alert32.alertData.discreteAlarmData;
			}

			if(alert.alertType == 2)
			{
				alert.alertData.relativeIndex = alert32.alertData.relativeIndex;
			}

			return err;
		}

		/// <summary>
		/// Works like nifWaitAlert on the extended record, which carries reserved bytes in place of
		/// subCode and unitIndex, and has four payload kinds.
		/// </summary>
		public static int nifWaitAlert2(int desc, out nifAlertData2_t alert, byte priority)
		{
			int err;
			alert = new nifAlertData2_t();
			nifAlertData2_t32 alert32;
			err = nifWaitAlert232(desc, out alert32, priority);
			if(err != E_OK)
				return err;

			alert.alertType = alert32.alertType;

			int length = alert32.deviceTag.Length - 1;
			while (length >= 0 && (alert32.deviceTag[length] == ' ' || alert32.deviceTag[length] == '\0'))
				length--;
			String deviceTag;
			deviceTag = new string(alert32.deviceTag, 0, length + 1);
			alert.deviceTag = deviceTag;

			String blockTag;
			blockTag = new string(alert32.blockTag, 0, Array.IndexOf(alert32.blockTag, '\0'));
			alert.blockTag = blockTag;

			String alarmName;
			alarmName = new string(alert32.alarmOrEventName, 0, Array.IndexOf(alert32.alarmOrEventName, '\0'));
			alert.alarmOrEventName = alarmName;

			alert.alertKey = alert32.alertKey;
			alert.standardType = alert32.standardType;
			alert.mfrType = alert32.mfrType;
			alert.messageType = alert32.messageType;
			alert.priority= alert32.priority;
			alert.timeStamp.lower= alert32.timeStamp.lower;
			alert.timeStamp.upper= alert32.timeStamp.upper;
			// reserved is an array field, so the assignment shares the array reference rather than
			// copying its bytes.
			alert.reserved = alert32.reserved;
			// Types 0 to 3 select analog, discrete, update and stdDiag; any other type leaves
			// alertData2 at its default.
			if(alert.alertType == 0)
			{
				alert.alertData2.analog = alert32.alertData.analog;
			}

			if(alert.alertType == 1)
			{
				alert.alertData2.discrete = alert32.alertData.discrete;
			}

			if(alert.alertType == 2)
			{
				alert.alertData2.update= alert32.alertData.update;
			}
			
			if(alert.alertType == 3)
			{
				alert.alertData2.stdDiag= alert32.alertData.stdDiag;
			}
			
			return err;
		}

		public static int nifGetObjectType(int ud, string name, out nifObjTypeList_t typeData)
		{
			int err;
			nifObjTypeList_t32 typeData32;
			// objTemp stays null when the native side returns no element block.
			short[] objTemp = null;
			typeData = new nifObjTypeList_t();

			err = nifGetObjectType32(ud, name, out typeData32);
			if(err != E_OK)
				return err;

			// The element array takes its size from numElems even when allElems turns out to be
			// null, and in that case it keeps default entries.
			typeData.allElems = new nifObjElem_t[typeData32.numElems];
			typeData.objectCode = typeData32.objectCode;

			String blockTag;
			// Cut at the first NUL of the 33-char buffer.
			blockTag = new string(typeData32.blockTag, 0, Array.IndexOf(typeData32.blockTag, '\0'));
			 typeData32.blockTag = null;
			typeData.blockTag = blockTag;

			// Elements are read and the native block is freed only when a pointer came back; with
			// a null pointer nothing is released.
			if(typeData32.allElems != IntPtr.Zero)
			{

			// The native block is read as pairs of 16-bit values, two shorts per element. Example:
			// numElems = 3 copies 6 shorts, and element 1 uses objTemp[2] and objTemp[3].
			objTemp = new short[typeData.allElems.Length * 2];
			Marshal.Copy(typeData32.allElems, objTemp, 0, objTemp.Length);
			for(int i = 0; i < typeData.allElems.Length; i++)
			{
				// The shorts are reinterpreted as ushort, so a raw -1 becomes 65535.
				typeData.allElems[i].objTypeIndex = (ushort) objTemp[2*i];
				typeData.allElems[i].objSize = (ushort) objTemp[2*i+1];
			}

			// Runs after the copy, because the data at allElems is released by this call.
			nifFreeObjectType32(ref typeData32);
			}

			return err;
		}

		public static int nifGetObjectName(int ud, string name, out string outName)
		{
			int err;
			// Starts with room for 33 chars, and the builder may grow to at most 100.
			System.Text.StringBuilder nameBuffer = 
				new System.Text.StringBuilder(33, 100);

			// Preset so that a failed call returns an empty string, not null.
			outName = ""; 
			err = nifGetObjectName32(ud, name, nameBuffer);
			if (err != E_OK)
			{
				return err; 
			}
			
			outName = nameBuffer.ToString(); 		
			return err;
		}

		public static int nifDownloadDomain(int ud, uint index, string fileName)
		{
			int err;
			err = nifDownloadDomain32(ud, index, fileName);
			return err;
		}

		public static int nifGetDeviceList(int desc, out nifDeviceInfo_t[] devInfo, ref ushort revision)
		{
			int err;
			string deviceID;
			string pdTag;

			// First attempt with room for 16 devices.
			ushort numDevices = (ushort)16;
			// revision is in/out; the value passed in is kept so that a retry can send it again
			// unchanged.
			ushort origRevision = revision;

			nifDeviceInfo_t32[] info32 = new nifDeviceInfo_t32[numDevices];

			for(int i = 0; i < numDevices; i++)
			{
				info32[i].deviceID = new Char[33];
				info32[i].pdTag = new Char[33];
			}

			// numDevices and revision may both be rewritten by the native side.
			err = nifGetDeviceList32(desc, info32, ref numDevices, ref revision);
			// Sized from the count after the first call, so the caller gets default entries
			// whatever the status.
			devInfo = new nifDeviceInfo_t[numDevices];
			for(int i = 0; i < numDevices; i++)
				devInfo[i] = new nifDeviceInfo_t();

			if(err == E_OK)
			{
				for(int i = 0; i < numDevices; i++)
				{
					deviceID = new string(info32[i].deviceID, 0, Array.IndexOf(info32[i].deviceID, '\0'));
					pdTag = new string(info32[i].pdTag, 0, Array.IndexOf(info32[i].pdTag, '\0'));
					devInfo[i].deviceID = deviceID;
					devInfo[i].pdTag = pdTag;
					devInfo[i].nodeAddress = info32[i].nodeAddress;
					devInfo[i].flags = info32[i].flags;
					// A non-zero pointer marks a device with native HSE data; it is read in place
					// and copied field by field into a managed object.
					if(info32[i].HseDeviceInfo != IntPtr.Zero)
					{
						// PtrToStructure copies the native block into a managed struct; the native
						// memory stays allocated until it is freed below.
						nifHseDeviceInfo_t32 hseInfo32 = (nifHseDeviceInfo_t32)Marshal.PtrToStructure(info32[i].HseDeviceInfo, typeof(nifHseDeviceInfo_t32));
						devInfo[i].HseDeviceInfo = new NationalInstruments.FieldBus.Wrapper.nifHseDeviceInfo_t();
						devInfo[i].HseDeviceInfo.IpAddress = hseInfo32.IpAddress;
						devInfo[i].HseDeviceInfo.deviceIndex = hseInfo32.deviceIndex;
						devInfo[i].HseDeviceInfo.maxDeviceIndex = hseInfo32.maxDeviceIndex;
						devInfo[i].HseDeviceInfo.hseRepeatTime = hseInfo32.hseRepeatTime;
						devInfo[i].HseDeviceInfo.state = hseInfo32.state;
						devInfo[i].HseDeviceInfo.type = hseInfo32.type;
						devInfo[i].HseDeviceInfo.deviceRedundancyState = hseInfo32.deviceRedundancyState;
						devInfo[i].HseDeviceInfo.duplicateDetectionState = hseInfo32.duplicateDetectionState;
						devInfo[i].HseDeviceInfo.lanRedundancyPort = hseInfo32.lanRedundancyPort;
						devInfo[i].HseDeviceInfo.reserved = hseInfo32.reserved;
						devInfo[i].HseDeviceInfo.annunciationVersionNumber = hseInfo32.annunciationVersionNumber;
						devInfo[i].HseDeviceInfo.hseDeviceVersionNumber = hseInfo32.hseDeviceVersionNumber;
						devInfo[i].HseDeviceInfo.numH1Ports = hseInfo32.numH1Ports;
						// numH1Ports decides how many elements are copied, so the destination
						// array must already hold at least that many.
						if(hseInfo32.h1VersionList != IntPtr.Zero)
						{
							Marshal.Copy(hseInfo32.h1VersionList, devInfo[i].HseDeviceInfo.h1VersionList, 0, (int) hseInfo32.numH1Ports);
						}
					}
				}
				// The native HSE data of the list is released once, after every device is copied.
				if(Array.Exists(info32, d => d.HseDeviceInfo != IntPtr.Zero))
					nifFreeDeviceList32(info32, numDevices);
			}
			else
				if(err == E_BUF_TOO_SMALL)
				{
					// Retry with the count reported by the failed call and fresh 33-char buffers.
					info32 = new nifDeviceInfo_t32[numDevices];
					for(int i = 0; i < numDevices; i++)
					{
						info32[i].deviceID = new Char[33];
						info32[i].pdTag = new Char[33];
					}

					// The first call may have changed revision, so the caller's original value is
					// sent again.
					revision = origRevision;
					err = nifGetDeviceList32(desc, info32, ref numDevices, ref revision);
					if(err != E_OK)
						return err;

					// After a successful retry, the caller gets back the revision value it passed
					// in, not the one the native side returned.
					revision = origRevision;
					for(int i = 0; i < numDevices; i++)
					{
						deviceID = new string(info32[i].deviceID, 0, Array.IndexOf(info32[i].deviceID, '\0'));
						pdTag = new string(info32[i].pdTag, 0, Array.IndexOf(info32[i].pdTag, '\0'));
						devInfo[i].deviceID = deviceID;
						devInfo[i].pdTag = pdTag;
						devInfo[i].nodeAddress = info32[i].nodeAddress;
						devInfo[i].flags = info32[i].flags;
						if(info32[i].HseDeviceInfo != IntPtr.Zero)
						{
							nifHseDeviceInfo_t32 hseInfo32 = (nifHseDeviceInfo_t32)Marshal.PtrToStructure(info32[i].HseDeviceInfo, typeof(nifHseDeviceInfo_t32));
							devInfo[i].HseDeviceInfo = new NationalInstruments.FieldBus.Wrapper.nifHseDeviceInfo_t();
							devInfo[i].HseDeviceInfo.IpAddress = hseInfo32.IpAddress;
							devInfo[i].HseDeviceInfo.deviceIndex = hseInfo32.deviceIndex;
							devInfo[i].HseDeviceInfo.maxDeviceIndex = hseInfo32.maxDeviceIndex;
							devInfo[i].HseDeviceInfo.hseRepeatTime = hseInfo32.hseRepeatTime;
							devInfo[i].HseDeviceInfo.state = hseInfo32.state;
							devInfo[i].HseDeviceInfo.type = hseInfo32.type;
							devInfo[i].HseDeviceInfo.deviceRedundancyState = hseInfo32.deviceRedundancyState;
							devInfo[i].HseDeviceInfo.duplicateDetectionState = hseInfo32.duplicateDetectionState;
							devInfo[i].HseDeviceInfo.lanRedundancyPort = hseInfo32.lanRedundancyPort;
							devInfo[i].HseDeviceInfo.reserved = hseInfo32.reserved;
							devInfo[i].HseDeviceInfo.annunciationVersionNumber = hseInfo32.annunciationVersionNumber;
							devInfo[i].HseDeviceInfo.hseDeviceVersionNumber = hseInfo32.hseDeviceVersionNumber;
							devInfo[i].HseDeviceInfo.numH1Ports = hseInfo32.numH1Ports;
							if(hseInfo32.h1VersionList != IntPtr.Zero)
							{
								Marshal.Copy(hseInfo32.h1VersionList, devInfo[i].HseDeviceInfo.h1VersionList, 0, (int) hseInfo32.numH1Ports);
								// On this path the version list is released with the C runtime
								// free, right after it is copied.
								free(hseInfo32.h1VersionList);
							}
							// Each HSE block is freed here one by one, unlike the success path
							// above, which releases the whole list with a single
							// nifFreeDeviceList32 call.
							free(info32[i].HseDeviceInfo); 
						}
					}
				}
			return err;
		}

		/// <summary>
		/// Private, so no instance is ever created; callers use the static methods only.
		/// </summary>
		private nifb()
		{
		}

		//raw 32 bit structures
		private struct nifAlertData2_t32
		{
			/// <summary>
			/// The fields follow the native record in declaration order. ByValArray fields are
			/// inline fixed-size buffers, so changing a SizeConst or the order of fields shifts
			/// every later offset.
			/// </summary>
			public byte alertType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] blockTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] alarmOrEventName;
			public byte alertKey;
			public byte standardType;
			public byte mfrType;
			public byte messageType;
			public byte priority;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=3)]
			public byte[] reserved;
			public nifTime_t timeStamp;
			public alertData2_t alertData;
		}

		private struct nifAlertData_t32
		{
			/// <summary>
			/// Same leading layout as nifAlertData2_t32; after timeStamp come subCode and
			/// unitIndex, then the payload union.
			/// </summary>
			public byte alertType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] blockTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] alarmOrEventName;
			public byte alertKey;
			public byte standardType;
			public byte mfrType;
			public byte messageType;
			public byte priority;
			public nifTime_t timeStamp;
			public ushort subCode;
			public ushort unitIndex;
			public alertData_t alertData;
		}

		private struct nifBlockInfo_t32
		{
			/// <summary>
			/// The copies in nifGetBlockList read each field in this order; numView3 and numView4
			/// are single bytes.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] fbTag;
			public ushort startIndex;
			public uint ddName;
			public uint ddItem;
			public ushort ddRev;
			public ushort profile;
			public ushort profileRev;
			public uint executionTime;
			public uint periodExecution;
			public ushort numParams;
			public ushort nextFb;
			public ushort startViewIndex;
			public byte numView3;
			public byte numView4;
			public ushort ordNum;
			public byte blockType;
		}

		private struct nifDeviceInfo_t32
		{
			/// <summary>
			/// Both text buffers are inline, and the wrapper fills each with a 33-char array before
			/// every call.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceID;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] pdTag;
			public byte nodeAddress;
			public uint flags;
			/// <summary>
			/// Pointer into native memory, zero when the device has no HSE data; nifGetDeviceList
			/// reads it with PtrToStructure.
			/// </summary>
			public IntPtr HseDeviceInfo;
		}

		private struct nifHseDeviceInfo_t32
		{
			/// <summary>
			/// Read only through PtrToStructure from the pointer in nifDeviceInfo_t32, never passed
			/// in by the wrapper.
			/// </summary>
			public uint IpAddress;
			public ushort deviceIndex;
			public ushort maxDeviceIndex;
			public uint hseRepeatTime;
			public byte state;
			public byte type;
			public byte deviceRedundancyState;
			public byte duplicateDetectionState;
			public ushort lanRedundancyPort;
			public ushort reserved;
			public uint annunciationVersionNumber;
			public uint hseDeviceVersionNumber;
			public uint numH1Ports;
			/// <summary>
			/// Native array of numH1Ports entries, released with free on the retry path.
			/// </summary>
			public IntPtr h1VersionList;
		}

		private struct nifInterfaceInfoEx_t32
		{
			/// <summary>
			/// The name buffer comes first here, before deviceID, with 66 chars against 33.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=66)]
			public char[] interfaceName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceID;
			public int type;
			public uint reserved;
		}

		private struct nifInterfaceInfo_t32
		{
			/// <summary>
			/// Same two buffers as the Ex form, without type and reserved.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=66)]
			public char[] interfaceName;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceID;
		}

		private struct nifObjTypeList_t32
		{
			/// <summary>
			/// numElems gives the count of element pairs behind allElems.
			/// </summary>
			public byte objectCode;
			public ushort numElems;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] blockTag;
			/// <summary>
			/// Native block of numElems pairs of 16-bit values, released through
			/// nifFreeObjectType32.
			/// </summary>
			public IntPtr allElems;
		}

		private struct nifTrendData_t32
		{
			/// <summary>
			/// The three tag buffers are each trimmed of trailing spaces and NULs by nifWaitTrend.
			/// </summary>
			public byte trendType;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] deviceTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] blockTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] paramName;
			public byte sampleType;
			public uint sampleInterval;
			public nifTime_t lastUpdate;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=16)]
			public byte[] status;
			/// <summary>
			/// 64 raw bytes whose element type depends on trendType.
			/// </summary>
			public trendData_t32 trendData;
		}

		private struct nifVFDInfo_t32
		{
			/// <summary>
			/// Each of the four text buffers is cut at its first NUL in nifGetVFDList.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] vfdTag;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] vendor;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] model;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=33)]
			public char[] revision;
			public short ODVersion;
			public ushort numTransducerBlocks;
			public ushort numFunctionBlocks;
			public ushort numActionObjects;
			public ushort numLinkObjects;
			public ushort numAlertObjects;
			public ushort numTrendObjects;
			public ushort numDomainObjects;
			public ushort totalObjects;
			public uint flags;
		}

		private struct trendData_t32
		{
			/// <summary>
			/// Untyped 64-byte block; nifWaitTrend copies it through unmanaged memory to read it as
			/// floats or other element types.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=64)]
			public byte[] memory;
		}
	}



}
