/*
 * Extends ListBox with chart settings held as dependency properties, so a theme style and template
 * can bind to them; the class adds no layout or drawing logic of its own. The static constructor
 * points the default style lookup at BarChart, and the instance constructor gives each chart a
 * BarMargin of 2 on every side.
 */
using System.Windows;
using System.Windows.Controls;

namespace fennevia.AFM.Client.Charting
{
    public class BarChart : ListBox
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults to null, and nothing in this class reads or validates it.
        /// </summary>
        public static readonly DependencyProperty ChartViewProperty
            = DependencyProperty.Register("ChartView", typeof(ChartView), typeof(BarChart),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Defaults to the literal "Footer" rather than an empty string, so a chart that never sets
        /// it still carries that text.
        /// </summary>
        public static readonly DependencyProperty FooterTextProperty
            = DependencyProperty.Register("FooterText", typeof(string), typeof(BarChart),
                new UIPropertyMetadata("Footer"));

        /// <summary>
        /// The default "{0}" is a composite format string with one placeholder. Used with
        /// string.Format it returns its argument's text unchanged, and a custom value must keep a
        /// {0} to include the key.
        /// </summary>
        public static readonly DependencyProperty KeyFormatProperty
            = DependencyProperty.Register("KeyFormat", typeof(string), typeof(BarChart),
                new UIPropertyMetadata("{0}"));

        /// <summary>
        /// Defaults to Vertical, whereas AnimatedBar defaults to Horizontal, so the two defaults
        /// differ and do not follow each other unless bound.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(BarChart),
              new UIPropertyMetadata(Orientation.Vertical));

        /// <summary>
        /// Both inline legend flags default to false.
        /// </summary>
        public static readonly DependencyProperty IsInlineLegendVisibleProperty
            = DependencyProperty.Register("IsInlineLegendVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsInlineLegendTitleVisibleProperty
            = DependencyProperty.Register("IsInlineLegendTitleVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(false));

        /// <summary>
        /// These two titles default to the English words "Value" and "Percent".
        /// </summary>
        public static readonly DependencyProperty ValueTitleProperty
            = DependencyProperty.Register("ValueTitle", typeof(string), typeof(BarChart),
              new UIPropertyMetadata("Value"));

        public static readonly DependencyProperty PercentTitleProperty
            = DependencyProperty.Register("PercentTitle", typeof(string), typeof(BarChart),
              new UIPropertyMetadata("Percent"));

        /// <summary>
        /// AreGridLinesVisible and IsLegendVisible default to false, while IsFooterVisible and
        /// AreSelectedItemDetailsVisible default to true.
        /// </summary>
        public static readonly DependencyProperty AreGridLinesVisibleProperty
            = DependencyProperty.Register("AreGridLinesVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(false));

        public static readonly DependencyProperty IsFooterVisibleProperty
            = DependencyProperty.Register("IsFooterVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(true));

        public static readonly DependencyProperty AreSelectedItemDetailsVisibleProperty
            = DependencyProperty.Register("AreSelectedItemDetailsVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(true));
        
        /// <summary>
        /// The default bar thickness of 10 is in device-independent units of 1/96 inch, as are all
        /// WPF sizes.
        /// </summary>
        public static readonly DependencyProperty BarWidthProperty
            = DependencyProperty.Register("BarWidth", typeof(double), typeof(BarChart),
              new UIPropertyMetadata(10.0));

        /// <summary>
        /// The metadata default is an empty Thickness of 0; the instance constructor replaces it
        /// with 2.
        /// </summary>
        public static readonly DependencyProperty BarMarginProperty
            = DependencyProperty.Register("BarMargin", typeof(Thickness), typeof(BarChart),
              new UIPropertyMetadata());

        public static readonly DependencyProperty IsLegendVisibleProperty
            = DependencyProperty.Register("IsLegendVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(false));

        /// <summary>
        /// Uses DockPanel's Dock enumeration and defaults to Bottom.
        /// </summary>
        public static readonly DependencyProperty LegendDockProperty
            = DependencyProperty.Register("LegendDock", typeof(Dock), typeof(BarChart),
              new UIPropertyMetadata(Dock.Bottom));

        /// <summary>
        /// ShowShadowOnSelect defaults to true and IsPercentColumnVisible to false.
        /// </summary>
        public static readonly DependencyProperty ShowShadowOnSelectProperty
            = DependencyProperty.Register("ShowShadowOnSelect", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(true));
        
        public static readonly DependencyProperty IsPercentColumnVisibleProperty
            = DependencyProperty.Register("IsPercentColumnVisible", typeof(bool), typeof(BarChart),
              new UIPropertyMetadata(false));

        #endregion Dependency Properties

        /// <summary>
        /// The CLR wrappers only forward to GetValue and SetValue. WPF bindings, styles and XAML
        /// set values through the dependency property system without calling these setters, so any
        /// logic added here would be skipped.
        /// </summary>
        public ChartView ChartView
        {
            get { return (ChartView)GetValue(ChartViewProperty); }
            set { SetValue(ChartViewProperty, value); }
        }

        public bool AreGridLinesVisible
        {
            get { return (bool)GetValue(AreGridLinesVisibleProperty); }
            set { SetValue(AreGridLinesVisibleProperty, value); }
        }

        public bool IsFooterVisible
        {
            get { return (bool)GetValue(IsFooterVisibleProperty); }
            set { SetValue(IsFooterVisibleProperty, value); }
        }

        public bool AreSelectedItemDetailsVisible
        {
            get { return (bool)GetValue(AreSelectedItemDetailsVisibleProperty); }
            set { SetValue(AreSelectedItemDetailsVisibleProperty, value); }
        }
        
        public string ValueTitle
        {
            get { return (string)GetValue(ValueTitleProperty); }
            set { SetValue(ValueTitleProperty, value); }
        }

        public string PercentTitle
        {
            get { return (string)GetValue(PercentTitleProperty); }
            set { SetValue(PercentTitleProperty, value); }
        }

        public bool IsInlineLegendTitleVisible
        {
            get { return (bool)GetValue(IsInlineLegendTitleVisibleProperty); }
            set { SetValue(IsInlineLegendTitleVisibleProperty, value); }
        }

        public string FooterText
        {
            get { return (string)GetValue(FooterTextProperty); }
            set { SetValue(FooterTextProperty, value); }
        }

        public string KeyFormat
        {
            get { return (string)GetValue(KeyFormatProperty); }
            set { SetValue(KeyFormatProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public bool IsInlineLegendVisible
        {
            get { return (bool)GetValue(IsInlineLegendVisibleProperty); }
            set { SetValue(IsInlineLegendVisibleProperty, value); }
        }

        public double BarWidth
        {
            get { return (double)GetValue(BarWidthProperty); }
            set { SetValue(BarWidthProperty, value); }
        }

        public Thickness BarMargin
        {
            get { return (Thickness)GetValue(BarMarginProperty); }
            set { SetValue(BarMarginProperty, value); }
        }

        public bool IsLegendVisible
        {
            get { return (bool)GetValue(IsLegendVisibleProperty); }
            set { SetValue(IsLegendVisibleProperty, value); }
        }

        public Dock LegendDock
        {
            get { return (Dock)GetValue(LegendDockProperty); }
            set { SetValue(LegendDockProperty, value); }
        }

        public bool ShowShadowOnSelect
        {
            get { return (bool)GetValue(ShowShadowOnSelectProperty); }
            set { SetValue(ShowShadowOnSelectProperty, value); }
        }

        public bool IsPercentColumnVisible
        {
            get { return (bool)GetValue(IsPercentColumnVisibleProperty); }
            set { SetValue(IsPercentColumnVisibleProperty, value); }
        }

        /// <summary>
        /// Without this override the control would look up ListBox's default style. With it, WPF
        /// looks for a style keyed by typeof(BarChart), typically in the assembly's
        /// Themes/Generic.xaml.
        /// </summary>
        static BarChart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BarChart),
                new FrameworkPropertyMetadata(typeof(BarChart)));

        }
        public BarChart()
            : base()
        {
            // Setting BarMargin here makes 2 a local value, which in WPF's precedence outranks any
            // style or template setter. A style therefore cannot change the margin; only a local
            // assignment or binding on the instance can.
            BarMargin = new Thickness(2);
        }
    }
}
