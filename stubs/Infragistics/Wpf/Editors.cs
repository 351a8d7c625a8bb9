// Stands in for Infragistics' WPF editors (Infragistics.Windows.Editors: XamTextEditor) and tab
// control (Infragistics.Windows.Controls.XamTabControl). WPF does not run here: these compile and bind.
using System;
using System.Windows;
using System.Windows.Controls;
using Infragistics.Windows.Editors.Events;

namespace Infragistics.Windows.Editors
{
    public class ValueEditor : Control
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(ValueEditor), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly RoutedEvent EditModeStartedEvent = EventManager.RegisterRoutedEvent(
            "EditModeStarted", RoutingStrategy.Bubble, typeof(EventHandler<EditModeStartedEventArgs>), typeof(ValueEditor));

        public static readonly RoutedEvent EditModeEndedEvent = EventManager.RegisterRoutedEvent(
            "EditModeEnded", RoutingStrategy.Bubble, typeof(EventHandler<EditModeEndedEventArgs>), typeof(ValueEditor));

        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The value as text (the same text that is shown).</summary>
        public string Text
        {
            get { return Value?.ToString() ?? ""; }
            // Setting Text stores the string itself as Value, with no conversion, whereas
            // Infragistics' editors convert the text to the editor's ValueType; reading it gives
            // Value's ToString, unformatted.
            set { Value = value; }
        }

        public string DisplayText => Value == null ? NullText?.ToString() ?? "" : Value.ToString();

        public object NullText { get; set; }

        public event EventHandler<EditModeStartedEventArgs> EditModeStarted { add { AddHandler(EditModeStartedEvent, value); } remove { RemoveHandler(EditModeStartedEvent, value); } }
        public event EventHandler<EditModeEndedEventArgs> EditModeEnded { add { AddHandler(EditModeEndedEvent, value); } remove { RemoveHandler(EditModeEndedEvent, value); } }
    }

    public class TextEditorBase : ValueEditor
    {
        public int SelectionStart { get; set; }
    }

    public class XamTextEditor : TextEditorBase { }
}

namespace Infragistics.Windows.Editors.Events
{
    public class EditModeStartedEventArgs : RoutedEventArgs
    {
        public EditModeStartedEventArgs(RoutedEvent e, object source) : base(e, source) { }
    }

    public class EditModeEndedEventArgs : RoutedEventArgs
    {
        public EditModeEndedEventArgs(RoutedEvent e, object source) : base(e, source) { }
    }
}

namespace Infragistics.Windows.Controls
{
    public class XamTabControl : TabControl { }
}
