/*
 * Main window code-behind that, while it is being constructed, registers an app-wide handler for
 * unhandled exceptions and then creates and starts a PosterController. An exception thrown by
 * start is only written to the console, so the window still opens. The unhandled-exception handler
 * shows the error, waits, then calls restartApp on the controller, and it swallows anything that
 * fails along the way.
 */
using System;
using System.Windows;
using MoviePoster;

namespace MoviePoster
{
    /// <summary>
    /// Interaction logic for startupWindow.xaml
    /// </summary>
    public partial class StartupWindow : Window
    {

        private PosterController controller;
        public StartupWindow()
        {
            InitializeComponent();
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
            controller = new PosterController();
            try
            {
                controller.start();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Fatal Error in poster controller: " + ex.Message);
            }
            this.Closing += new System.ComponentModel.CancelEventHandler(StartupWindow_Closing);
        }

        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                MessageBox.Show("Unknown Fatal Error: " + e.ExceptionObject.ToString());
                // Blocks the thread that raised the exception for 30000 ms before the restart.
                System.Threading.Thread.Sleep(30000);
                controller.restartApp();
                
            }
            catch
            {
            }
        }

        void StartupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }
        public void showMessageBox(string message)
        {
            System.Windows.MessageBox.Show(message);
        }
    }
}
