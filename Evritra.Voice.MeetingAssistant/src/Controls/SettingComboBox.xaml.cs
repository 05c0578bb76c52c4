/*
 * Wraps a combo box in a settings row: Header fills the label, ItemSource fills the list, and the
 * selected item is bound to a view-model property named by SelectedItemName. Header and list are
 * copied into the inner controls by property callbacks. The selection binding is rebuilt whenever
 * the data context changes, and the inner combo box's selection events are raised again through
 * this control's SelectionChanged event.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// SettingComboBox.xaml 的交互逻辑
    /// </summary>
    public partial class SettingComboBox : UserControl
    {
        /// <summary>
        /// 下拉框选择事件
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;

        /// <summary>
        /// 标头
        /// </summary>
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(nameof(Header), typeof(string), typeof(SettingComboBox), new PropertyMetadata { PropertyChangedCallback = OnHeaderPropertyChanged} );

        /// <summary>
        /// 标头
        /// </summary>
        public string Header { get => (string)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

        /// <summary>
        /// Copies a new header into the text block; a null header leaves the previous text showing.
        /// </summary>
        private static void OnHeaderPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingComboBox uc = d as SettingComboBox;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.HeaderTBK.Text = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 列表
        /// </summary>
        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(nameof(ItemSource), typeof(System.Collections.IEnumerable), typeof(SettingComboBox), new PropertyMetadata { PropertyChangedCallback = OnItemSourcePropertyChanged });

        /// <summary>
        /// 列表
        /// </summary>
        public System.Collections.IEnumerable ItemSource { get => (System.Collections.IEnumerable)GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }

        /// <summary>
        /// Hands the new collection to the inner combo box; setting ItemSource to null leaves the
        /// old items in the list rather than clearing it.
        /// </summary>
        private static void OnItemSourcePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingComboBox uc = d as SettingComboBox;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.ContentCBX.ItemsSource = e.NewValue as System.Collections.IEnumerable;
            }
        }

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public static readonly DependencyProperty SelectedItemNameProperty = DependencyProperty.Register(nameof(SelectedItemName), typeof(string), typeof(SettingComboBox), new PropertyMetadata { PropertyChangedCallback = null });

        /// <summary>
        /// 绑定的名称
        /// </summary>
        public string SelectedItemName { get => (string)GetValue(SelectedItemNameProperty); set => SetValue(SelectedItemNameProperty, value); }

        /// <summary>
        /// 构造
        /// </summary>
        public SettingComboBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Forwards the inner event unchanged, so handlers receive the inner combo box as sender,
        /// not this control.
        /// </summary>
        private void ContentCBX_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SelectionChanged?.Invoke(sender, e);
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null data context skips rebinding and keeps the binding to the previous source.
            if (e.NewValue != null)
            {
                var modelBinding = new System.Windows.Data.Binding
                {
                    Source = e.NewValue,
                    Path = new PropertyPath(SelectedItemName),
                };
                // The path comes from SelectedItemName at this moment, so it must be set before
                // the data context. SelectedItem binds two-way by default: picking an item updates
                // the model property, and a model change moves the selection.
                System.Windows.Data.BindingOperations.SetBinding(ContentCBX, System.Windows.Controls.Primitives.Selector.SelectedItemProperty, modelBinding);
            }
        }
    }
}
