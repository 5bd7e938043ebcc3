using System.Windows;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Data of a change of the selected date.
    /// </summary>
    public class DateSelectionChangedEventArgs : RoutedEventArgs { }

    /// <summary>
    /// Data of typed text that is not a valid date.
    /// </summary>
    public class InvalidEntryEventArgs : RoutedEventArgs { }
}
