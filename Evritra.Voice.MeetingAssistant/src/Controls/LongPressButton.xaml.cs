/*
 * Declares a Button subclass that adds no members or behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public class LongPressButton : Button
    {
    }
}
