/*
 * Code-behind whose constructor only loads the control's XAML through InitializeComponent, adding
 * no other behavior.
 */
using System.Windows;
using System.Windows.Controls;

namespace xamlSpinnersWPF
{
    /// <summary>
    /// Interaction logic for ucSpinnerSwirl.xaml
    /// </summary>
    public partial class ucSpinnerSwirl
    {
        public ucSpinnerSwirl()
        {
            this.InitializeComponent();
            return;
        }
    }
}
