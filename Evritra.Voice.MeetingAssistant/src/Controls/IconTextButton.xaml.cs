/*
 * A user control that pairs an icon button and a text button so they act as one. The dependency
 * properties below hold the icon glyph, the label, the two brushes and a shared command parameter,
 * and Loaded copies them onto both inner buttons. When the data context changes, both buttons'
 * Command is bound to the property named by CommandName on the new context. A click on either
 * button is raised again through the single Click event, so a subscriber handles both in one
 * place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    public partial class IconTextButton : UserControl
    {
        public IconTextButton()
        {
            this.InitializeComponent ();
        }

        /// <summary>
        /// The values are copied once, when the control loads. A value set through these properties
        /// after Loaded does not reach the buttons, because nothing else writes them. Both buttons
        /// get the same CommandParameterObject, so whichever one is clicked runs its command with
        /// the same argument.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.IconBtn.Content = IconContent;
            this.IconBtn.Foreground = IconContentForeground;
            this.IconBtn.CommandParameter = CommandParameterObject;

            this.TextBtn.Content = IconText;
            this.TextBtn.Foreground = IconTextForeground;
            this.TextBtn.CommandParameter = CommandParameterObject;
        }

        /// <summary>
        /// The empty-string default means an unset icon or label gives the button an empty string
        /// as content rather than null.
        /// </summary>
        public static readonly DependencyProperty IconContentProperty = DependencyProperty.Register(
            "IconContent", typeof(string), typeof(IconTextButton), new PropertyMetadata(string.Empty));

        public string IconContent
        {
            get { return (string)GetValue(IconContentProperty); }
            set { SetValue(IconContentProperty, value); }
        }

        public static readonly DependencyProperty IconContentForegroundProperty = DependencyProperty.Register(
            "IconContentForeground", typeof(Brush), typeof(IconTextButton), new PropertyMetadata(null));

        public Brush IconContentForeground
        {
            get { return (Brush)GetValue(IconContentForegroundProperty); }
            set { SetValue(IconContentForegroundProperty, value); }
        }

        public static readonly DependencyProperty IconTextProperty = DependencyProperty.Register(
            "IconText", typeof(string), typeof(IconTextButton), new PropertyMetadata(string.Empty));

        public string IconText
        {
            get { return (string)GetValue(IconTextProperty); }
            set { SetValue(IconTextProperty, value); }
        }

        public static readonly DependencyProperty IconTextForegroundProperty = DependencyProperty.Register(
            "IconTextForeground", typeof(Brush), typeof(IconTextButton), new PropertyMetadata(null));

        public Brush IconTextForeground
        {
            get { return (Brush)GetValue(IconTextForegroundProperty); }
            set { SetValue(IconTextForegroundProperty, value); }
        }

        /// <summary>
        /// This holds the name of a property on the data context, not a command object. It is read
        /// only inside the data-context handler, so it must already hold its value when the context
        /// arrives.
        /// </summary>
        public static readonly DependencyProperty CommandNameProperty = DependencyProperty.Register(
            "CommandName", typeof(string), typeof(IconTextButton), new PropertyMetadata(string.Empty));

        public string CommandName
        {
            get { return (string)GetValue(CommandNameProperty); }
            set { SetValue(CommandNameProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterObjectProperty = DependencyProperty.Register(
            "CommandParameterObject", typeof(Object), typeof(IconTextButton), new PropertyMetadata(null));

        public Object CommandParameterObject
        {
            get { return GetValue(CommandParameterObjectProperty); }
            set { SetValue(CommandParameterObjectProperty, value); }
        }

        /// <summary>
        /// use command to trigger button click event.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null new context leaves any earlier bindings in place. Each button gets its own
            // Binding whose explicit Source is the new context object, so the path resolves
            // against it directly. For example, a CommandName of "SaveCommand" binds Command to
            // NewValue.SaveCommand on both buttons.
            if (e.NewValue != null)
            {
                //command binding the parent datacontext.
                Binding iconBtnBinding = new Binding();
                iconBtnBinding.Source = e.NewValue;
                iconBtnBinding.Path = new PropertyPath(CommandName);
                BindingOperations.SetBinding(IconBtn, Button.CommandProperty, iconBtnBinding);

                //command binding the parent datacontext.
                Binding textBtnBinding = new Binding();
                textBtnBinding.Source = e.NewValue;
                textBtnBinding.Path = new PropertyPath(CommandName);
                BindingOperations.SetBinding(TextBtn, Button.CommandProperty, textBtnBinding);
            }
        }

        /// <summary>
        /// Button icon or text click event.
        /// </summary>
        public event RoutedEventHandler Click;
        /// <summary>
        /// Both handlers pass the inner button, not this control, as sender, so subscribers can
        /// tell which of the two was clicked. With no subscribers the click has no effect here
        /// beyond any bound command the button runs itself.
        /// </summary>
        private void IconBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(sender, e);
            }
        }
        private void TextBtn_Click(object sender, RoutedEventArgs e)
        {
            if (Click != null)
            {
                Click(sender, e);
            }
        }
    }
}
