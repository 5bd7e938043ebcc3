/// <summary>
/// CS树形控件
/// </summary>
namespace Client.Controls
{
    using System.Windows.Controls;

    /// <summary>
    /// CS树形控件
    /// </summary>
    public partial class CSTreeView : TreeView
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CSTreeView"/> class.
        /// </summary>
        public CSTreeView()
        {
            // Unlike CSComboBox, this loads its XAML in the designer as well.
            InitializeComponent();
        }
        #endregion
    }
}
