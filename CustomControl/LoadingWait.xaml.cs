using System.Windows;
using System.Windows.Controls;

namespace Beldevo.Year_2021_Rep.CustomControl
{
    /// <summary>
    /// The overlay shown while work runs: a translucent cover with a busy bar and the tip text.
    /// </summary>
    public partial class LoadingWait : UserControl
    {
        /// <summary>
        /// The text shown under the busy bar.
        /// </summary>
        public static readonly DependencyProperty TipProperty =
            DependencyProperty.Register("Tip", typeof(string), typeof(LoadingWait), new PropertyMetadata("请稍候..."));

        public string Tip
        {
            get { return (string)GetValue(TipProperty); }
            set { SetValue(TipProperty, value); }
        }

        public LoadingWait()
        {
            InitializeComponent();
        }
    }
}
