/*
 * Computes BarSize, the pixel length of a bar, as Value's share of MaxValue scaled to the
 * control's ActualWidth when Horizontal or ActualHeight when Vertical, with a floor of 2. Changes
 * to Value, MaxValue or the rendered size all lead to StartBarSizeAnimation, which sets BarSize
 * directly. A change of Orientation alone triggers no recomputation until one of those three
 * changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace fennevia.AFM.Client.Charting
{
    public class AnimatedBar : Control
    {
        public static readonly DependencyProperty MaxValueProperty
            = DependencyProperty.Register("MaxValue", typeof(double), typeof(AnimatedBar),
            new UIPropertyMetadata(100.0, OnMaxValueChanged));

        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register("Value", typeof(double), typeof(AnimatedBar),
             new UIPropertyMetadata(0.0, OnValueChanged));

        public static readonly DependencyProperty OrientationProperty
            = DependencyProperty.Register("Orientation", typeof(Orientation), typeof(AnimatedBar),
            new UIPropertyMetadata(Orientation.Horizontal));

        /// <summary>
        /// Output property written by StartBarSizeAnimation for the control template to read; its
        /// default of 0 stands until the first recomputation.
        /// </summary>
        public static readonly DependencyProperty BarSizeProperty
            = DependencyProperty.Register("BarSize", typeof(double), typeof(AnimatedBar),
            new UIPropertyMetadata(0.0));

        /// <summary>
        /// Besides selecting the default style, the class handler on SizeChanged recomputes
        /// whenever layout gives the control a new actual size. Before the first layout pass both
        /// actual sizes are 0, so BarSize sits at the floor of 2 until that handler fires.
        /// </summary>
        static AnimatedBar()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AnimatedBar), new FrameworkPropertyMetadata(typeof(AnimatedBar)));

            //Tricks to make bar height on Vertical depend on ActualHeight instead of Height and on Horizontal on ActualWidth instead of Width
            EventManager.RegisterClassHandler(typeof(AnimatedBar), AnimatedBar.SizeChangedEvent, new RoutedEventHandler(OnSizeChanged));
        }

        public double MaxValue
        {
            get { return (double)GetValue(MaxValueProperty); }
            set { SetValue(MaxValueProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        public double BarSize
        {
            get { return (double)GetValue(BarSizeProperty); }
            set { SetValue(BarSizeProperty, value); }
        }

        private static void OnSizeChanged(object sender, RoutedEventArgs e)
        {
            var bar = (AnimatedBar)sender;
            bar.RecalculateBarSize();
        }

        private static void OnMaxValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            (sender as AnimatedBar).RecalculateBarSize();
        }

        private void RecalculateBarSize()
        {
            StartBarSizeAnimation();
        }

        private static void OnValueChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var bar = (AnimatedBar)sender;
            bar.StartBarSizeAnimation();
        }

        private void StartBarSizeAnimation()
        {
            // Vertical is the fallback: any Orientation other than Horizontal measures against
            // ActualHeight.
            var maxSize = ActualHeight;

            if (Orientation == Orientation.Horizontal)
                maxSize = ActualWidth;

            // Guards the division and the unmeasured case. Example: Value 25, MaxValue 100 and
            // ActualWidth 200 give 25 / 100 * 200 = 50. Value 0 or a negative Value gives the
            // floor of 2. Value 150 gives 300, longer than the control, because no upper clamp
            // applies.
            if (MaxValue > 0 && maxSize > 0)
            {
                var convertedValue = (Value / MaxValue) * maxSize;
                BarSize = Math.Max(2, convertedValue);
            }
            else
            {
                BarSize = 2;
            }
        }
    }
}
