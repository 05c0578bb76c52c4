using System;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
#pragma warning disable CS0649
namespace Evritra.Voice.MeetingAssistant
{
    /// <summary>
    /// Sequential layout mirrors the native structure. cbSize must be set to the marshaled size of
    /// this struct before it is passed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct NOTIFYICONIDENTIFIER
    {
        /// <summary>
        /// The size of this structure, in bytes.
        /// </summary>
        public uint cbSize;

        /// <summary>
        /// A handle to the parent window for notification icon notifications and user interface events.
        /// </summary>
        public IntPtr hWnd;

        /// <summary>
        /// An application-defined identifier for the notification icon.
        /// </summary>
        public int uID;

        /// <summary>
        /// A registered GUID that identifies the icon.
        /// </summary>
        public Guid guidItem;
    }
}
#pragma warning restore CS0649
