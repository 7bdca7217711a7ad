/*
 * Extends Button with a Caption string and an Orientation value, both registered as dependency
 * properties so styles, templates and bindings can use them. The static constructor makes WPF look
 * up the default style keyed by ButtonEx instead of the one for Button.
 */
using System.Windows;
using System.Windows.Controls;

namespace fennevia.AFM.Client
{
    public class ButtonEx : Button
    {
        #region Caption Dependency Property
        /// <summary>
        /// The default is string.Empty, so reading an unset Caption returns an empty string rather
        /// than null.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.Register(
                "Caption",
                typeof(string),
                typeof(ButtonEx),
                new UIPropertyMetadata(string.Empty));

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }
        #endregion

        #region Orientation Dependency Property
        /// <summary>
        /// The default is Vertical. Nothing in this class reads the value; it is only stored here.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty =
            DependencyProperty.Register(
                "Orientation",
                typeof(Orientation),
                typeof(ButtonEx),
                new UIPropertyMetadata(Orientation.Vertical));

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }
        #endregion


        static ButtonEx()
        {
            // Without this override, WPF would keep applying the standard Button style to the
            // control.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ButtonEx),
                new FrameworkPropertyMetadata(typeof(ButtonEx)));
        }
    }
}
