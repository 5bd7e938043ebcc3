using System.Windows.Controls;

namespace Client.Controls.DateControls
{
    /// <summary>
    /// Container of one row in a MonthCalendarContainer.
    /// </summary>
    public class MonthCalendarItem : ListBoxItem
    {
    }
}
