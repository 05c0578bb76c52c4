/*
 * Bundles the pair strings and brushes for highlight, search and focused-search marking, plus a
 * source flag, into one argument object.
 */
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Converters
{
    public class DisplayTextArgs
    {
        public string highlightPairs;
        public SolidColorBrush highlightBrush;
        public string searchPairs;
        public SolidColorBrush searchBrush;
        public string searchFocusPairs;
        public SolidColorBrush searchFocusBrush;
        public bool isSource = false;
    }
}
