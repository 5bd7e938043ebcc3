using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// Borderless ListView that wraps to its width.
    /// </summary>
    public partial class CSListView : ListView
    {
        public CSListView()
        {
            InitializeComponent();
        }
    }
}
