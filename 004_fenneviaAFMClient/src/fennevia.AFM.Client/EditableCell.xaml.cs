/*
 * A content control with a bindable Value property of any type, defaulting to null. Its default
 * style is looked up by this type, so a theme style supplies its look.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace fennevia.AFM.Client
{
	public class EditableCell : ContentControl
	{
		public static readonly DependencyProperty ValueProperty;
		static EditableCell()
		{
			ValueProperty = DependencyProperty.Register("Value", typeof(Object), typeof(EditableCell),
				new UIPropertyMetadata(null));

			DefaultStyleKeyProperty.OverrideMetadata(
				typeof(EditableCell),
				new FrameworkPropertyMetadata(typeof(EditableCell)));
		}


		public object Value
		{
			get { return GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}
	}
}
