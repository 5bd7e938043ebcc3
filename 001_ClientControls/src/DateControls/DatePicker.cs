using System;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Date entry with a drop-down calendar; Value is the chosen date, null when none.
    /// </summary>
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}
