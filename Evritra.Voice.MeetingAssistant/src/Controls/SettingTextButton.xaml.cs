/*
 * Builds a settings row with a description, an optional second line of text and a button whose
 * command is bound to a view-model command named by CommandName. Text values are copied into the
 * inner controls by property callbacks, and the sub-description callback also shows or collapses
 * its text block and moves the main description. The command binding is created when the data
 * context changes and reads CommandName at that moment, so CommandName must be set first.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// SettingTextButton.xaml 的交互逻辑
    /// </summary>
    public partial class SettingTextButton : UserControl
    {
        /// <summary>
        /// 描述
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingTextButton), new PropertyMetadata { PropertyChangedCallback = OnDescriptionPropertyChanged });

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

        /// <summary>
        /// Copies a new description into the main text block; a null value leaves the old text
        /// showing.
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingTextButton uc = d as SettingTextButton;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.DescTBK.Text = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 描述
        /// </summary>
        public static readonly DependencyProperty SubDescriptionProperty = DependencyProperty.Register(nameof(SubDescription), typeof(string), typeof(SettingTextButton), new PropertyMetadata { PropertyChangedCallback = OnSubDescriptionPropertyChanged });

        /// <summary>
        /// 描述
        /// </summary>
        public string SubDescription { get => (string)GetValue(SubDescriptionProperty); set => SetValue(SubDescriptionProperty, value); }

        private static void OnSubDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingTextButton uc = d as SettingTextButton;
            if (uc == null) return;

            // A non-null sub-description makes its text block visible, fills it, and gives the
            // main description a new margin to make room.
            if (e.NewValue != null)
            {
                uc.SubDescTBK.Visibility = System.Windows.Visibility.Visible;
                uc.SubDescTBK.Text = e.NewValue?.ToString();
                uc.DescTBK.Margin = new System.Windows.Thickness(20, 27, 20, 5);
            }
            else
            {
                // Null only collapses the block; the old text and the margin set earlier on the
                // main description stay as they were.
                uc.SubDescTBK.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 按钮内容
        /// </summary>
        public static readonly DependencyProperty ButtonContentProperty = DependencyProperty.Register(nameof(ButtonContent), typeof(string), typeof(SettingTextButton), new PropertyMetadata { PropertyChangedCallback = OnButtonContentPropertyChanged });

        /// <summary>
        /// 按钮内容
        /// </summary>
        public string ButtonContent { get => (string)GetValue(ButtonContentProperty); set => SetValue(ButtonContentProperty, value); }

        /// <summary>
        /// Sets the button's label; a null value keeps the previous label.
        /// </summary>
        private static void OnButtonContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingTextButton uc = d as SettingTextButton;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.ContentBtn.Content = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public static readonly DependencyProperty CommandNameProperty = DependencyProperty.Register(nameof(CommandName), typeof(string), typeof(SettingTextButton), new PropertyMetadata { PropertyChangedCallback = null });

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public string CommandName { get => (string)GetValue(CommandNameProperty); set => SetValue(CommandNameProperty, value); }

        /// <summary>
        /// 构造
        /// </summary>
        public SettingTextButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebinds the button's command to the property named by CommandName on the new data
        /// context, replacing any earlier binding. A null data context keeps the old binding, and a
        /// change to CommandName after the data context is set takes effect only on the next data
        /// context change.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                var modelBinding = new System.Windows.Data.Binding
                {
                    Source = e.NewValue,
                    Path = new PropertyPath(CommandName),
                };
                System.Windows.Data.BindingOperations.SetBinding(ContentBtn, Button.CommandProperty, modelBinding);
            }
        }
    }
}
