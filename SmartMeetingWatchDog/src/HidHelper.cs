/*
 * Declares the native entry points of hclient.dll for listing, reading from and writing to HID
 * devices, plus the DEVINFO struct that carries a device's descriptor strings and IDs across the
 * interop boundary. Per the parameter docs, HcDll_New creates a context handle that every other
 * call takes. HcDll_OpenReadDevice yields a second handle, and HcDll_ReadDevice and
 * HcDll_CloseReadDevice take it alongside the context. The static using lets DEVINFO appear
 * unqualified in the HcDll_GetDevInfo signature.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using static SmartMeetingWatchDog.HidHelper.DevInfo;

namespace SmartMeetingWatchDog
{
    /// <summary>
    /// Holds only static extern declarations, so it keeps no state of its own. None of the imports
    /// set CallingConvention or CharSet, so the interop defaults apply to every call.
    /// </summary>
    public class HidHelper
    {
        /// <summary>
        /// 创建HID设备场景
        /// </summary>
        /// <returns>Handle</returns>
        [DllImport("hclient.dll")]
        public static extern IntPtr HcDll_New();

        /// <summary>
        /// 初始化HID设备场景
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <returns>0</returns>
        [DllImport("hclient.dll")]
        public static extern int HcDll_Init(IntPtr handle);

        /// <summary>
        /// 获取HID设备数量
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <returns>HID设备数量</returns>
        [DllImport("hclient.dll")]
        public static extern int HcDll_GetDeviceCount(IntPtr handle);

        /// <summary>
        /// 获取HID设备指定索引的DevInfo
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="index">HID设备Index</param>
        /// <returns>DevInfo数据指针</returns>
        [DllImport("hclient.dll")]
        public static extern IntPtr HcDll_GetDeviceInfo(IntPtr handle, int index);

        /// <summary>
        /// 打开HID读取数据
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="index">HID设备Index</param>
        /// <param name="reportId">HID设备ReportId</param>
        /// <returns>读取数据Handle</returns>
        [DllImport("hclient.dll")]
        public static extern IntPtr HcDll_OpenReadDevice(IntPtr handle, int index, int reportId);

        /// <summary>
        /// 读取HID数据（1byte）
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="deviceHandle">HID设备Handle</param>
        /// <returns>数据指针</returns>
        [DllImport("hclient.dll")]
        public static extern IntPtr HcDll_ReadDevice(IntPtr handle, IntPtr deviceHandle);

        /// <summary>
        /// 关闭HID读取数据场景
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="deviceHandle">HID设备Handle</param>
        /// <returns>0</returns>
        [DllImport("hclient.dll")]
        public static extern int HcDll_CloseReadDevice(IntPtr handle, IntPtr deviceHandle);

        /// <summary>
        /// WriteHID设备数据
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="index">HID设备Index</param>
        /// <param name="data">数据</param>
        /// <returns>0</returns>
        [DllImport("hclient.dll")]
        public static extern int HcDll_WriteDevice(IntPtr handle, int index, byte data);

        /// <summary>
        /// 获取HID设备描述符
        /// </summary>
        /// <param name="handle">HcDll_New返回的场景Handle</param>
        /// <param name="pDevInfo">DevInfo Structure</param>
        /// <returns>0</returns>
        [DllImport("hclient.dll")]
        public static extern int HcDll_GetDevInfo(IntPtr handle, ref DEVINFO pDevInfo);

        public class DevInfo
        {
            /// <summary>
            /// With no StructLayout attribute the struct is laid out sequentially, so the field
            /// order and the fixed string sizes must match the native structure exactly.
            /// HcDll_GetDevInfo receives it by ref and fills it in place. Under DataContract, only
            /// fields marked DataMember are serialized.
            /// </summary>
            [DataContract]
            public struct DEVINFO
            {
                /// <summary>
                /// Lacking DataMember, models is dropped whenever DEVINFO goes through a data
                /// contract serializer. ByValTStr with the default ANSI char set makes this an
                /// inline 512-character buffer whose last slot holds the null terminator, so at
                /// most 511 characters come back.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
                public string models;

                [DataMember]
                public int idVendor;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                [DataMember]
                public string vendor;

                /// <summary>
                /// Kept as the raw int the native side writes; nothing here decodes its digits.
                /// </summary>
                [DataMember]
                public int bcdDevice;

                [DataMember]
                public int idProduct;

                /// <summary>
                /// Inline 64-character buffer like vendor and product, so longer native text is cut
                /// to 63 characters plus the terminator.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                [DataMember]
                public string manufactuer;

                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
                [DataMember]
                public string product;

                /// <summary>
                /// The smallest string buffer, at 32 characters, so a serial number longer than 31
                /// characters is returned truncated.
                /// </summary>
                [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
                [DataMember]
                public string serialNum;
            };
        }
    }
}
