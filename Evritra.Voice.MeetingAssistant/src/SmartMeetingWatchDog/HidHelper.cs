/*
 * Declares managed entry points into the native hclient.dll for counting, describing, reading and
 * writing HID devices. Every function except HcDll_New takes as its first argument the IntPtr
 * handle that HcDll_New returns, and HcDll_GetDevInfo fills a DEVINFO passed by reference.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using Evritra.Voice.Common;

namespace SmartMeetingWatchDog
{
	/// <summary>
	/// HID辅助类，提供HID设备操作的相关功能
	/// </summary>
	public class HidHelper
	{
		// DLL 导入
		[DllImport("hclient.dll")]
		public static extern IntPtr HcDll_New();
		[DllImport("hclient.dll")]
		public static extern int HcDll_Init(IntPtr handle);

		[DllImport("hclient.dll")]
		public static extern Int32 HcDll_GetDeviceCount(IntPtr handle);

		[DllImport("hclient.dll")]
		public static extern IntPtr HcDll_GetDeviceInfo(IntPtr handle, Int32 index);

		[DllImport("hclient.dll")]
		public static extern IntPtr HcDll_OpenReadDevice(IntPtr handle, Int32 index, Int32 reportId);

		[DllImport("hclient.dll")]
		public static extern IntPtr HcDll_ReadDevice(IntPtr handle, IntPtr deviceHandle);

		[DllImport("hclient.dll")]
		public static extern Int32 HcDll_CloseReadDevice(IntPtr handle, IntPtr deviceHandle);
		[DllImport("hclient.dll")]
		public static extern Int32 HcDll_WriteDevice(IntPtr handle, Int32 index, byte data);

		[DllImport("hclient.dll")]
		public static extern Int32 HcDll_GetDevInfo(IntPtr handle, ref DevInfo.DEVINFO pDevInfo);

		/// <summary>
		/// 设备信息类
		/// </summary>
		public class DevInfo
		{
			/// <summary>
			/// 设备信息结构体
			/// </summary>
			[DataContract]
			public struct DEVINFO
			{
				/// <summary>
				/// Field order and the SizeConst values fix the native layout, since ByValTStr
				/// stores each string inline. With the default ANSI marshalling the struct spans
				/// 512+4+64+4+4+64+64+32 = 748 bytes, so reordering or resizing a field breaks
				/// HcDll_GetDevInfo. This field has no DataMember, so data contract serialization
				/// skips it.
				/// </summary>
				[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 512)]
				public string models;
				[DataMember]
				public Int32 idVendor;
				[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
				[DataMember]
				public string vendor;
				[DataMember]
				public Int32 bcdDevice;
				[DataMember]
				public Int32 idProduct;
				[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
				[DataMember]
				public string manufactuer;
				[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 64)]
				[DataMember]
				public string product;
				[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 32)]
				[DataMember]
				public string serialNum;
			}
		}
	}
}
