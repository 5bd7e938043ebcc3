/*
 * Declares the handler signatures for date selection changes and invalid entry events.
 */
namespace Client.Controls.DateControls
{
    public delegate void DateSelectionChangedEventHandler(object sender, DateSelectionChangedEventArgs e);

    public delegate void InvalidEntryEventHandler(object sender, InvalidEntryEventArgs e);
}
