/*
 * Builds a settings row with a description, a button showing a folder path and an edit button,
 * with each button's command bound to a view-model command named by a string property.
 * Description, FolderPath and EditButtonContent are copied into the inner text block and buttons
 * by property callbacks. Both command bindings are created together whenever the data context
 * changes. The path names are read only then, so PathCommandName and EditCommandName must be set
 * before the data context is assigned.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
    /// <summary>
    /// SettingFolderButton.xaml 的交互逻辑
    /// </summary>
    public partial class SettingFolderButton : UserControl
    {
        /// <summary>
        /// 描述
        /// </summary>
        public static readonly DependencyProperty DescriptionProperty = DependencyProperty.Register(nameof(Description), typeof(string), typeof(SettingFolderButton), new PropertyMetadata { PropertyChangedCallback = OnDescriptionPropertyChanged });

        /// <summary>
        /// 描述
        /// </summary>
        public string Description { get => (string)GetValue(DescriptionProperty); set => SetValue(DescriptionProperty, value); }

        /// <summary>
        /// Copies a new description into the text block; a null value leaves the old text showing.
        /// </summary>
        private static void OnDescriptionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingFolderButton uc = d as SettingFolderButton;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.DescTBK.Text = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 路径
        /// </summary>
        public static readonly DependencyProperty FolderPathProperty = DependencyProperty.Register(nameof(FolderPath), typeof(string), typeof(SettingFolderButton), new PropertyMetadata { PropertyChangedCallback = OnFolderPathPropertyChanged });

        /// <summary>
        /// 路径
        /// </summary>
        public string FolderPath { get => (string)GetValue(FolderPathProperty); set => SetValue(FolderPathProperty, value); }

        /// <summary>
        /// Shows the path as the path button's content; setting FolderPath to null keeps the last
        /// path on the button.
        /// </summary>
        private static void OnFolderPathPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingFolderButton uc = d as SettingFolderButton;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.PathBtn.Content = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 编辑按钮内容
        /// </summary>
        public static readonly DependencyProperty EditButtonContentProperty = DependencyProperty.Register(nameof(EditButtonContent), typeof(string), typeof(SettingFolderButton), new PropertyMetadata { PropertyChangedCallback = OnEditButtonContentPropertyChanged });

        /// <summary>
        /// 编辑按钮内容
        /// </summary>
        public string EditButtonContent { get => (string)GetValue(EditButtonContentProperty); set => SetValue(EditButtonContentProperty, value); }

        /// <summary>
        /// Sets the edit button's label; a null value keeps the previous label.
        /// </summary>
        private static void OnEditButtonContentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SettingFolderButton uc = d as SettingFolderButton;
            if (uc == null) return;

            if (e.NewValue != null)
            {
                uc.EditBtn.Content = e.NewValue?.ToString();
            }
        }

        /// <summary>
        /// 打开路径绑定的名称
        /// </summary>
        public static readonly DependencyProperty PathCommandNameProperty = DependencyProperty.Register(nameof(PathCommandName), typeof(string), typeof(SettingFolderButton), new PropertyMetadata { PropertyChangedCallback = null });

        /// <summary>
        /// 打开路径内容绑定的名称
        /// </summary>
        public string PathCommandName { get => (string)GetValue(PathCommandNameProperty); set => SetValue(PathCommandNameProperty, value); }

        /// <summary>
        /// 编辑按钮绑定的名称
        /// </summary>
        public static readonly DependencyProperty EditCommandNameProperty = DependencyProperty.Register(nameof(EditCommandName), typeof(string), typeof(SettingFolderButton), new PropertyMetadata { PropertyChangedCallback = null });

        /// <summary>
        /// 编辑按钮绑定的名称
        /// </summary>
        public string EditCommandName { get => (string)GetValue(EditCommandNameProperty); set => SetValue(EditCommandNameProperty, value); }

        /// <summary>
        /// 构造
        /// </summary>
        public SettingFolderButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Rebuilds both command bindings against the new data context; a null data context skips
        /// this, and the buttons keep their commands from the previous source.
        /// </summary>
        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
            {
                // The path button takes its command from the property named by PathCommandName on
                // the data context; when that command's CanExecute returns false, the button is
                // disabled.
                var modelBinding = new System.Windows.Data.Binding
                {
                    Source = e.NewValue,
                    Path = new PropertyPath(PathCommandName),
                };
                System.Windows.Data.BindingOperations.SetBinding(PathBtn, Button.CommandProperty, modelBinding);

                // The edit button is bound the same way using EditCommandName. Each SetBinding
                // replaces the button's earlier command binding, so repeated data context changes
                // don't stack bindings.
                var modelEditBinding = new System.Windows.Data.Binding
                {
                    Source = e.NewValue,
                    Path = new PropertyPath(EditCommandName),
                };
                System.Windows.Data.BindingOperations.SetBinding(EditBtn, Button.CommandProperty, modelEditBinding);
            }
        }
    }
}
