using System;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Date entry with a drop-down calendar; Value is the chosen date, today's until another is picked.
    /// </summary>
    public class DatePicker : System.Windows.Controls.DatePicker
    {
        public DatePicker()
        {
            SelectedDate = DateTime.Today;
        }

        public DateTime? Value
        {
            get { return SelectedDate; }
            set { SelectedDate = value; }
        }
    }
}
