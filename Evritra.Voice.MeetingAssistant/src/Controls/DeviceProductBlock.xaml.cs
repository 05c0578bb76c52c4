/*
 * Product button that opens a device information URL, given at construction and trimmed once, in
 * the default handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Evritra.Voice.Common;
using Evritra.Voice.Common.CMSCloudAPI;
using Evritra.Voice.MeetingAssistant.Views;
using Evritra.Voice.MeetingAssistant.Views.DeviceView.Data;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// Interaction logic for DeviceProductBlock.xaml
    /// </summary>
    public partial class DeviceProductBlock : UserControl
    {
        private string _infoUrl;

        public DeviceProductBlock(string infoUrl)
        {
            InitializeComponent();
            _infoUrl = infoUrl.Trim();
        }

        private void ProductBtn_Click(object sender, RoutedEventArgs e)
        {
            // Only an https URL is opened; any other value, including an empty one, makes the
            // click do nothing.
            if (_infoUrl.Trim().StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
            {
                System.Diagnostics.Process.Start(_infoUrl);
            }
        }
    }
}
