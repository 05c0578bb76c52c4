/*
 * Rounds the corners of a Button's template Border: the CornerRadius dependency property is copied
 * into a private field, and the Loaded handler applies that field to the first visual child.
 */
using System.Windows;
using System.Windows.Controls;

namespace Evritra.Voice.MeetingAssistant.Controls
{
	/// <summary>
	/// CornerButton is an abstraction of traditional Button control for the sake of supporting corner fillet
	/// </summary>
	public class CornerButton : Button
	{
		private double _cornerRadius;

		public double CornerRadius
		{
			get { return (double)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}
		public static readonly DependencyProperty CornerRadiusProperty =
			DependencyProperty.Register(
				name: nameof(CornerRadius),
				propertyType: typeof(double),
				ownerType: typeof(CornerButton),
				typeMetadata: new PropertyMetadata(0d, new PropertyChangedCallback(OnCornerRadiusPropertyChanged))
				);

		private static void OnCornerRadiusPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var button = d as CornerButton;
			// Round-trips the new value through its string form to refresh the field that the
			// Loaded handler reads.
			double.TryParse(e.NewValue.ToString(), out button._cornerRadius);
		}

		public CornerButton() : base()
		{
			this.Loaded += CornerButton_Loaded;
		}

		private void CornerButton_Loaded(object sender, RoutedEventArgs e)
		{
			// Zero, the default, leaves the template untouched; for example, 8 gives all four
			// Border corners a radius of 8.
			if (_cornerRadius > 0)
			{
				var border = this.GetVisualChild(0) as Border;
				border.CornerRadius = new System.Windows.CornerRadius(_cornerRadius);
			}
		}
	}
}
