using System.Windows.Controls;

namespace Client.Controls
{
    /// <summary>
    /// CheckBox with the client's text colour and a hand cursor.
    /// </summary>
    public partial class CSCheckBox : CheckBox
    {
        public CSCheckBox()
        {
            InitializeComponent();
        }
    }
}
