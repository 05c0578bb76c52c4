/*
 * Wraps a check box in a settings row whose label comes from Description and whose checked state
 * is bound to a view-model property named by IsCheckedName. The label is copied into the text
 * block by a property callback. The check box binding is built by hand each time the data context
 * changes, using the name held at that moment.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// SettingCheckBox.xaml 的交互逻辑
    /// </summary>
    public partial class SettingCheckBox : UserControl
    {
        /// <summary>
        /// 描述
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingCheckBox), new PropertyMetadata { PropertyChangedCallback = OnDescriptionPropertyChanged });

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }    

        /// <summary>
        /// Copies a new description into the text block; setting Description to null leaves the
        /// previous text showing.
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingCheckBox uc = d as SettingCheckBox;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.DescTBK.Text = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public static readonly DependencyProperty IsCheckedNameProperty = DependencyProperty.Register(nameof(IsCheckedName), typeof(string), typeof(SettingCheckBox), new PropertyMetadata { PropertyChangedCallback = null});

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public string IsCheckedName { get => (string)GetValue(IsCheckedNameProperty); set => SetValue(IsCheckedNameProperty, value); }

        /// <summary>
        /// 构造
        /// </summary>
        public SettingCheckBox()
        {
            InitializeComponent();
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context skips rebinding, so the check box stays bound to the previous
            // source.
            if (e.NewValue != null)
            {
                // The path is read from IsCheckedName now, so that name must be set before the
                // data context arrives; changing it later has no effect until the data context
                // changes again.
                var modelBinding = new System.Windows.Data.Binding
                {
                    Source = e.NewValue,
                    Path = new PropertyPath(IsCheckedName),
                };
                // SetBinding replaces any earlier binding on IsChecked; IsChecked binds two-way by
                // default, so clicking the box writes back to the model property.
                System.Windows.Data.BindingOperations.SetBinding(SwitchCB, System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, modelBinding);
            }
        }
    }
}
