/// <summary>
/// 下拉列表控件
/// </summary>
namespace Client.Controls
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// The cs ComboBoxc
    /// </summary>
    public partial class CSComboBox : ComboBox
    {
        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CSComboBox"/> class.
        /// </summary>
        public CSComboBox()
        {
            // In the designer InitializeComponent is skipped, so there the control appears without
            // its XAML content.
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                InitializeComponent();
            }
        }
        #endregion
    }
}
