using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Evritra.Voice.WindowManagement
{
    /// <summary>
    /// The red dot on an element that has something new (the tray menu's settings item): the attached
    /// property IsPromptEnabled adds or removes it.
    /// </summary>
    public class PromptAdorner : Adorner
    {
        public static readonly DependencyProperty IsPromptEnabledProperty = DependencyProperty.RegisterAttached(
            "IsPromptEnabled", typeof(bool), typeof(PromptAdorner), new PropertyMetadata(false, OnIsPromptEnabledChanged));

        public static bool GetIsPromptEnabled(DependencyObject element)
        {
            return (bool)element.GetValue(IsPromptEnabledProperty);
        }

        public static void SetIsPromptEnabled(DependencyObject element, bool value)
        {
            element.SetValue(IsPromptEnabledProperty, value);
        }

        public PromptAdorner(UIElement adornedElement) : base(adornedElement)
        {
            // The dot takes no mouse input, so clicks reach the element beneath it.
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // A dot of radius 3 centred 8 units left of and below the top-right corner.
            drawingContext.DrawEllipse(Brushes.Red, null, new Point(AdornedElement.RenderSize.Width - 8, 8), 3, 3);
        }

        private static void OnIsPromptEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a FrameworkElement has IsLoaded and Loaded, so other objects never get a dot.
            if (!(d is FrameworkElement element))
            {
                return;
            }
            // The adorner layer exists only once the element is in a loaded visual tree.
            if (!element.IsLoaded)
            {
                // Removing before adding keeps one handler however often the value changes before
                // load. The handler stays attached, so each later Loaded applies the current value
                // again.
                element.Loaded -= Element_Loaded;
                element.Loaded += Element_Loaded;
                return;
            }
            Update(element);
        }

        private static void Element_Loaded(object sender, RoutedEventArgs e)
        {
            Update((FrameworkElement)sender);
        }

        private static void Update(FrameworkElement element)
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(element);
            if (layer == null)
            {
                return;
            }
            // Old dots are removed first, so setting true twice draws one dot and setting false
            // clears it; GetAdorners returns null when the element has none.
            foreach (Adorner adorner in layer.GetAdorners(element) ?? new Adorner[0])
            {
                if (adorner is PromptAdorner)
                {
                    layer.Remove(adorner);
                }
            }
            if (GetIsPromptEnabled(element))
            {
                layer.Add(new PromptAdorner(element));
            }
        }
    }
}
