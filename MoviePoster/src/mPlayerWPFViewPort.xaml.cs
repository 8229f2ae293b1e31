/*
 * A user control around a Windows Forms host. It exposes the host's window handle as an int and
 * stops layout errors in the host from being rethrown.
 */
using System.Windows;
using System.Windows.Controls;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for mPlayerWPFViewPort.xaml
    /// </summary>
    public partial class mPlayerWPFViewPort : UserControl
    {
        public mPlayerWPFViewPort()
        {
            InitializeComponent();
        }
        public int handle()
        {

            // Casts the host's `IntPtr` handle to int for callers that take an integer window
            // handle.
            return (int)windowsFormsHost1.Handle;
        }

        private void windowsFormsHost1_LayoutError(object sender, System.Windows.Forms.Integration.LayoutExceptionEventArgs e)
        {
            // Setting `ThrowException` to false tells the host not to rethrow the layout
            // exception.
            e.ThrowException = false;
        }
    }
}
