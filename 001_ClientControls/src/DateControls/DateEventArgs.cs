using System;
using System.Windows;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Data of a change of the selected date.
    /// </summary>
    public class DateSelectionChangedEventArgs : RoutedEventArgs
    {
        public DateSelectionChangedEventArgs(DateTime? oldDate, DateTime? newDate)
        {
            OldDate = oldDate;
            NewDate = newDate;
        }

        public DateTime? OldDate { get; private set; }

        public DateTime? NewDate { get; private set; }
    }

    /// <summary>
    /// Data of typed text that is not a valid date.
    /// </summary>
    public class InvalidEntryEventArgs : RoutedEventArgs
    {
        public InvalidEntryEventArgs(string entryText)
        {
            EntryText = entryText;
        }

        public string EntryText { get; private set; }
    }
}
