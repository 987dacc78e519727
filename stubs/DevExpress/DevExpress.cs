// Stand-in for DevExpress's WPF controls, which no registry here serves: only the types and
// members that src/ uses, so the program builds and its code runs. It draws nothing.
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/gauges", "DevExpress.Xpf.Gauges")]

namespace DevExpress.Xpf.Core
{
    public static class ApplicationThemeHelper
    {
        /// <summary>
        /// This stub only stores the name; in DevExpress, setting it applies that theme to the
        /// application.
        /// </summary>
        public static string ApplicationThemeName { get; set; }
    }
}

namespace DevExpress.Xpf.Editors
{
    /// <summary>
    /// Minimum, Maximum and Value come from RangeBase.
    /// </summary>
    public class ProgressBarEdit : RangeBase
    {
    }
}

namespace DevExpress.Xpf.Gauges
{
    public class CircularGaugeControl : Control
    {
        public ObservableCollection<ArcScale> Scales { get; } = new ObservableCollection<ArcScale>();
    }

    public class ArcScale : FrameworkElement
    {
        public double StartValue { get; set; }
        public double EndValue { get; set; }
        public double StartAngle { get; set; }
        public double EndAngle { get; set; }
        public ObservableCollection<ArcScaleMarker> Markers { get; } = new ObservableCollection<ArcScaleMarker>();
        public ObservableCollection<ArcScaleNeedle> Needles { get; } = new ObservableCollection<ArcScaleNeedle>();
        public ObservableCollection<ArcScaleRange> Ranges { get; } = new ObservableCollection<ArcScaleRange>();
    }

    public class ArcScaleNeedle : FrameworkElement
    {
        public double Value { get; set; }
        public bool Visible { get; set; } = true;
    }

    public class ValueChangedEventArgs : EventArgs
    {
        public double NewValue { get; set; }
    }

    /// <summary>
    /// Raises ValueChanged whenever Value takes a different value.
    /// </summary>
    public class ArcScaleMarker : FrameworkElement
    {
        private double value;

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(ArcScaleMarker), new PropertyMetadata(true));

        public bool Visible
        {
            get { return (bool)GetValue(VisibleProperty); }
            set { SetValue(VisibleProperty, value); }
        }

        public double Value
        {
            get { return value; }
            set
            {
                if (value == this.value)
                    return;
                this.value = value;
                ValueChanged?.Invoke(this, new ValueChangedEventArgs { NewValue = value });
            }
        }
    }

    public enum RangeValueType { Absolute, Percent }

    public struct RangeValue
    {
        public double Value { get; }
        public RangeValueType RangeValueType { get; }

        public RangeValue(double value, RangeValueType type = RangeValueType.Absolute)
        {
            Value = value;
            RangeValueType = type;
        }
    }

    public class RangeOptions
    {
        public double Thickness { get; set; }
    }

    public class DefaultArcScaleRangePresentation
    {
        public Brush Fill { get; set; }
    }

    public class ArcScaleRange
    {
        public RangeValue StartValue { get; set; }
        public RangeValue EndValue { get; set; }
        public RangeOptions Options { get; set; }
        public DefaultArcScaleRangePresentation Presentation { get; set; }
        public bool Visible { get; set; }
    }
}
