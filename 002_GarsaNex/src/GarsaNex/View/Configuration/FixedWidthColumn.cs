/*
 * Pins a GridView column's width: any value given to Width, including one set by dragging the
 * header, is coerced to FixedWidth, and changing FixedWidth re-runs that coercion. FixedWidth
 * defaults to NaN, which a GridViewColumn treats as auto-size.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarsaNex.View.Configuration
{
    class FixedWidthColumn : GridViewColumn
    {
        static FixedWidthColumn()
        {
            FixedWidthProperty = DependencyProperty.Register("FixedWidth", typeof(double), typeof(FixedWidthColumn), new FrameworkPropertyMetadata(Double.NaN, OnFixedWidthChanged));

            // Only the coercion of the inherited Width is overridden for this type, so every Width
            // write passes through OnCoerceWidth; with FixedWidth 120, a dragged width of 200 is
            // turned back into 120.
            WidthProperty.OverrideMetadata(typeof(FixedWidthColumn), new FrameworkPropertyMetadata(null, new CoerceValueCallback(OnCoerceWidth)));
        }

        public static readonly DependencyProperty FixedWidthProperty;

        public double FixedWidth
        {
            get
            {
                return (double)GetValue(FixedWidthProperty);
            }
            set
            {
                SetValue(FixedWidthProperty, value);
            }
        }

        private static void OnFixedWidthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FixedWidthColumn column = o as FixedWidthColumn;
            if (column != null)
                column.CoerceValue(WidthProperty);
        }

        private static object OnCoerceWidth(DependencyObject o, object baseValue)
        {
            FixedWidthColumn column = o as FixedWidthColumn;
            if (column != null)
                return column.FixedWidth;

            return baseValue;
        }
    }
}
