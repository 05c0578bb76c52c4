/*
 * Fills the popup's grid from code once the XAML has loaded. The constructor adds six 12-point
 * text blocks with localized strings: four across row 0, and one in column 0 of each of rows 1 and
 * 2.
 */
using System.Windows.Controls;
using Evritra.Voice.Localization.PresenterDisplay;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// HoverRightPopup.xaml 的交互逻辑
    /// </summary>
    public partial class HoverRightPopup : UserControl
    {
        public HoverRightPopup()
        {
            // This call must come first because it creates VoiceEngineGrid from the XAML, and the
            // Children.Add calls below need that field.
            InitializeComponent();
            TextBlock textBlock00 = new TextBlock();
            textBlock00.Text = StringResources.VoiceEngine_PopupGrid_R0C0;
            textBlock00.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock00);
            // The row and column are attached properties, so setting them after Add still places
            // the block. If the XAML grid defines fewer rows or columns, WPF puts the block in the
            // last one.
            Grid.SetRow(textBlock00, 0);
            Grid.SetColumn(textBlock00, 0);

            TextBlock textBlock01 = new TextBlock();
            textBlock01.Text = StringResources.VoiceEngine_PopupGrid_R0C1;
            textBlock01.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock01);
            Grid.SetRow(textBlock01, 0);
            Grid.SetColumn(textBlock01, 1);

            TextBlock textBlock02 = new TextBlock();
            textBlock02.Text = StringResources.VoiceEngine_PopupGrid_R0C2;
            textBlock02.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock02);
            Grid.SetRow(textBlock02, 0);
            Grid.SetColumn(textBlock02, 2);

            TextBlock textBlock03 = new TextBlock();
            textBlock03.Text = StringResources.VoiceEngine_PopupGrid_R0C3;
            textBlock03.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock03);
            Grid.SetRow(textBlock03, 0);
            Grid.SetColumn(textBlock03, 3);

            // Rows 1 and 2 only get column 0, so their other cells stay empty.
            TextBlock textBlock10 = new TextBlock();
            textBlock10.Text = StringResources.VoiceEngine_PopupGrid_R1C0;
            textBlock10.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock10);
            Grid.SetRow(textBlock10, 1);
            Grid.SetColumn(textBlock10, 0);

            TextBlock textBlock20 = new TextBlock();
            textBlock20.Text = StringResources.VoiceEngine_PopupGrid_R2C0;
            textBlock20.FontSize = 12;
            VoiceEngineGrid.Children.Add(textBlock20);
            Grid.SetRow(textBlock20, 2);
            Grid.SetColumn(textBlock20, 0);
        }
    }
}
