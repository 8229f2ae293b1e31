/*
 * Lets the user view, enter, import and back up a product license through a ProductLicenseManager
 * built from a public key embedded as a resource. The constructor calls init, which reads the
 * license file in the system location and chooses between the registered-details grid and the
 * new-registration grid. Activation sends the form's code and name fields to the manager. A
 * licensed or trial result is saved both to that file and to the current user's registry. Import
 * copies a chosen file into those two stores, and backup writes the stored license, falling back
 * to the registry copy, to a chosen path.
 */
namespace MoviePoster
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using Microsoft.Win32;
    using Registration;
    using System.IO;
    using MoviePoster;


    /// <summary>
    /// Interaction logic for RegistrationWindow.xaml
    /// </summary>
    public partial class RegistrationWindow : Window
    {
        /// <summary>
        /// Built once in init and reused by activation, import and export. The two LoadLicence
        /// helpers build their own managers.
        /// </summary>
        private ProductLicenseManager _licenseManager;
        private List<string> activationBindings;
        

        /// <summary>
        /// init runs on the constructor's thread, so a license file whose loads keep returning an
        /// unsettled status delays the window by up to ten 500 ms pauses.
        /// </summary>
        public RegistrationWindow()
        {
            InitializeComponent();

            bool registered = init();
            if (registered)
            {
                showRegisteredInfo();
            }
            else
            {
                showNewRegistration();
            }

        }
        #region UI Logic
        /// <summary>
        /// The grids are toggled as a pair, so exactly one is visible and enabled at a time.
        /// </summary>
        private void showNewRegistration()
        {
            NewRegistrationGrid.Visibility = System.Windows.Visibility.Visible;
            NewRegistrationGrid.IsEnabled = true;
            RegisteredInfoGrid.Visibility = System.Windows.Visibility.Hidden;
            RegisteredInfoGrid.IsEnabled = false;
        }
        private void showRegisteredInfo()
        {
            NewRegistrationGrid.Visibility = System.Windows.Visibility.Hidden;
            NewRegistrationGrid.IsEnabled = false;
            RegisteredInfoGrid.Visibility = System.Windows.Visibility.Visible;
            RegisteredInfoGrid.IsEnabled = true;
        }

        #endregion

        /// <summary>
        /// Only switches back to the entry grid; the license file and registry entry are left as
        /// they are.
        /// </summary>
        private void voidRegistration()
        {
            showNewRegistration();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
           
            // Any answer other than Yes leaves the registered view showing.
            MessageBoxResult response = MessageBox.Show("This will void your current registration! Are you sure you want to Continue?", "Warning!", MessageBoxButton.YesNo);
            if (response == MessageBoxResult.Yes)
            {
                voidRegistration();
            }
        }

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            bool registered = activate();
            if (registered == false)
            {
                return;
            }
            // Reached only after a licensed or trial activation. It turns off the startup
            // registration prompt and saves settings before switching grids. A failed activation
            // leaves the entry form open with its messages.
            Properties.Settings.Default.ShowRegistrationOnStartup = false;
            Properties.Settings.Default.Save();
            showRegisteredInfo();
        }

        protected ProductLicenseManager InitializeLicenseManager()
        {
            string publicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            return new ProductLicenseManager(publicKey);
        }

        private void populateRegistrationDetails(ProductLicense l)
        {
            try
            {
                RegEmail.Content = l.LicenseInfo.RegisteredToEmail;
                RegFirstName.Content = l.LicenseInfo.RegisteredToFirstName;
                RegLastName.Content = l.LicenseInfo.RegisteredToLastName;
                RegType.Content = l.LicenseInfo.RegistrationCode;
                String details = "";
                // Trial text appears only when TrialDays is positive: 30 days with 12 left gives
                // "30 Trial , 12 Days Remaining". Otherwise the label is cleared. Any exception,
                // such as a null LicenseInfo, is swallowed and can leave the labels partly filled.
                if (l.TrialDays > 0)
                {
                    details = l.TrialDays + " Trial , " + l.TrialDaysLeft + " Days Remaining";
                }
                else
                {
                    details = "";
                }
                RegDetails.Content = details;
            }
            catch { }
        }

        private bool init()
        {
            _licenseManager = InitializeLicenseManager();
         
            String systemLocation = locations.systemLocation;
            bool registered = false;

            // With no file at the fixed name, the registry is not consulted and the window opens
            // in the entry view.
            if (File.Exists(Path.Combine(systemLocation, "MoviePoster.lic")))
            {
                int i = 0;
                int k = 10;
                bool j = false;
                // Up to ten loads are tried. Licensed, Trial, TrialExpired or ActivationRequired
                // end the loop, and any other status such as NotLicensed sets j false and tries
                // again. The 500 ms sleep follows every attempt, so even an immediate Licensed
                // result costs half a second.
                while (i < k && j == false)
                {
                    i++;
                    ProductLicense l = _licenseManager.LoadLicenseFromFile(Path.Combine(systemLocation, "MoviePoster.lic"));
                    switch (l.Status)
                    {
                        case LicenseStatus.Licensed:

                            lblMessage.Content = "This copy of MoviePoster has been registered.";
                            lblerror.Content = "";
                            populateRegistrationDetails(l);
                            // Only Licensed and Trial make init return true. TrialExpired and
                            // ActivationRequired end the loop but leave the entry view showing.
                            registered = true;
                            j = true;
                            break;
                        case LicenseStatus.Trial:
                            lblMessage.Content = "This copy of MoviePoster has been registered as a trial. ";
                            lblerror.Content = l.StatusReason;
                            populateRegistrationDetails(l);
                            registered = true;
                            j = true;
                            break;
                        case LicenseStatus.TrialExpired:
                            lblMessage.Content = "The trial period has expired.";
                            lblerror.Content = l.StatusReason;
                            j = true;
                            break;
                        case LicenseStatus.ActivationRequired:
                            lblMessage.Content = "The current registration is not valid for this machine.";
                            lblerror.Content = "";
                            j = true;
                            break;
                        default:
                            lblMessage.Content = "MoviePoster is not registered.";
                            lblerror.Content = l.StatusReason;
                            j = false;
                            break;

                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            else
            {
                lblMessage.Content = "MoviePoster is not registered.";
                lblerror.Content = "License File Was Not Found";
            }

       
                        
            return registered;
        }

        private ProductLicense LoadLicenceFromFile(String FileName)
        {
            ProductLicenseManager mgr;
            ProductLicense _license = null;


            string publicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            mgr = new ProductLicenseManager(publicKey);
            String systemLocation = locations.systemLocation;

            // Uses the same retry rule as init and returns the last license loaded, so after ten
            // unsettled attempts the caller gets the tenth result. A missing file yields
            // NotLicensed with reason "Not Found", and the manager is not called.
            if (File.Exists(FileName))
            {
                int i = 0;
                int k = 10;
                bool j = false;
                while (i < k && j == false)
                {
                    i++;
                    _license = mgr.LoadLicenseFromFile(FileName);
                    if (_license.Status == LicenseStatus.Licensed || _license.Status == LicenseStatus.Trial || _license.Status == LicenseStatus.TrialExpired || _license.Status == LicenseStatus.ActivationRequired)
                    {
                        j = true;
                    }
                    else
                    {
                        j = false;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            else
            {
                _license = new ProductLicense(LicenseStatus.NotLicensed, "Not Found");
            }

            return _license;
        }

        private ProductLicense LoadLicenceFromRegistry(String VendorName, String ProductName)
        {
            ProductLicenseManager mgr;
            ProductLicense _license = null;


            string publicKey = Helpers.GetResourceString("MoviePoster.RSAKeys.PublicKey.xml");
            mgr = new ProductLicenseManager(publicKey);
            String systemLocation = locations.systemLocation;

            RegistryKey currentUser = Registry.CurrentUser.OpenSubKey("Software", true);
            string productRegistrationKey = VendorName + "\\" + ProductName + "\\Registration";
            // The existence test opens VendorName\ProductName\Registration directly under
            // HKEY_CURRENT_USER. If that key is absent, the result is NotLicensed "Not Found";
            // otherwise the load is retried like the file loader.
            RegistryKey productKey = Registry.CurrentUser.OpenSubKey(productRegistrationKey);

            if (productKey!=null)
            {
                int i = 0;
                int k = 10;
                bool j = false;
                while (i < k && j == false)
                {
                    i++;
                    _license = mgr.LoadLicenseFromRegistry(VendorName, ProductName );
                    if (_license.Status == LicenseStatus.Licensed || _license.Status == LicenseStatus.Trial || _license.Status == LicenseStatus.TrialExpired || _license.Status == LicenseStatus.ActivationRequired)
                    {
                        j = true;
                    }
                    else
                    {
                        j = false;
                    }
                    System.Threading.Thread.Sleep(500);
                }
            }
            else
            {
                _license = new ProductLicense(LicenseStatus.NotLicensed, "Not Found");
            }

            return _license;
        }

        private void importExsistingLicense(String sourceFileName)
        {
            try
            {
                String systemLocation = locations.systemLocation;
                String destLicenseFileLocation = Path.Combine(systemLocation, "MoviePoster.lic");
                String productVendorName = "BrabeVo";
                String productName = "MoviePoster";


                // The loaded license is saved to both stores whatever its status. Failures are
                // swallowed, so the caller cannot tell whether the import worked.
                ProductLicense newlicense = LoadLicenceFromFile(sourceFileName);
                _licenseManager.SaveLicenseToFile(destLicenseFileLocation, newlicense);
                _licenseManager.SaveLicenseToRegistry(productVendorName, productName, newlicense);
            }
            catch { }
        }

        private void exportExsistingLicense(String destFileName)
        {
            try
            {
                String systemLocation = locations.systemLocation;
                String sourceLicenseFileLocation = Path.Combine(systemLocation, "MoviePoster.lic");
                ProductLicense newlicense = LoadLicenceFromFile(sourceLicenseFileLocation);
                // NotLicensed, which includes a missing system file, triggers a try of the
                // registry copy. Whatever results is written to the chosen path.
                if (newlicense.Status == LicenseStatus.NotLicensed)
                {
                    try
                    {
                        newlicense = LoadLicenceFromRegistry("BrabeVo", "MoviePoster");
                    }
                    catch { }
                    
                }
                _licenseManager.SaveLicenseToFile(destFileName, newlicense);
            }
            catch { }
        }

        private bool activate()
        {
            // Becomes true only for Licensed or Trial, the two cases that also save to the file
            // and registry. Other statuses only set the labels, and an exception is logged and
            // returns false.
            bool registrationSaved = false;
            try
            {

                string systemLocation = locations.systemLocation;
                string licenseFileLocation = Path.Combine(systemLocation, "MoviePoster.lic");
                string productVendorName = "BrabeVo";
                string productName = "MoviePoster";



                this.Cursor = System.Windows.Input.Cursors.Wait;

                string activateString = "activationBinding3";

                // The activation call uses the fixed binding name plus the form's code, first
                // name, last name and email, and the wait cursor is shown while it runs.
                ProductLicense l = _licenseManager.ActivateProduct(activateString, txtRegistrationCode.Text, txtFirstName.Text, txtLastName.Text, txtEmail.Text);

                this.Cursor = System.Windows.Input.Cursors.Arrow;
                switch (l.Status)
                {
                    case LicenseStatus.Licensed:
                        lblMessage.Content = "The registration key is correct! MoviePoster is now registered.";
                        _licenseManager.SaveLicenseToFile(licenseFileLocation, l);
                        _licenseManager.SaveLicenseToRegistry(productVendorName, productName, l);
                        populateRegistrationDetails(l);
                        registrationSaved = true;
                        break;
                    case LicenseStatus.Trial:
                        lblMessage.Content = "This registration code has a trial.";
                        lblerror.Content = l.StatusReason;
                        registrationSaved = true;
                        _licenseManager.SaveLicenseToFile(licenseFileLocation, l);
                        _licenseManager.SaveLicenseToRegistry(productVendorName, productName, l);
                        populateRegistrationDetails(l);
                        break;
                    case LicenseStatus.TrialExpired:
                        lblMessage.Content = "The trial period has expired.";
                        lblerror.Content = l.StatusReason;
                        break;
                    case LicenseStatus.Error:
                        lblMessage.Content = "There was an error trying to register MoviePoster.";
                        lblerror.Content = l.StatusReason;
                        break;
                    case LicenseStatus.ActivationLimitExceeded:
                        lblMessage.Content = "Maximum registrations have been exceeded.";
                        lblerror.Content = "";
                        break;
                    default:
                        lblMessage.Content = "The registration key you entered is not valid.";
                        lblerror.Content = "";
                        break;
                }
            }
            catch (Exception e)
            {
                PosterController.LogWriter.WriteLine("Error saving registration: " + e.Message);
            }
            return registrationSaved;
        }

        private void txtRegistrationCode_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // The Register button is enabled only at exactly 35 characters; 34 or 36 keep it
            // disabled.
            if (!String.IsNullOrEmpty(txtRegistrationCode.Text) && txtRegistrationCode.Text.Length == 35)
            {
                RegisterButton.IsEnabled = true;
            }
            else
            {
                RegisterButton.IsEnabled = false;
            }
        }

        private void ImportRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.FileName = "MoviePoster.lic";

            openFileDialog1.Filter = "MoviePoster License File (*.lic)|*.lic";
            // Only an existing .lic file can be picked, starting in the user's Documents folder.
            openFileDialog1.CheckFileExists = true;
            openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            System.Windows.Forms.DialogResult result = openFileDialog1.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                string fileName = openFileDialog1.FileName;

                importExsistingLicense(fileName);
                // Switches to the registered view whether or not the import succeeded, without
                // refreshing the detail labels from the imported license.
                showRegisteredInfo();
            }
        }

        private void backupRegistrationButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.FileName = "MoviePoster.lic";
            // New or existing paths are accepted, and AddExtension appends .lic when the user
            // types no extension. Cancelling writes nothing.
            saveFileDialog1.CheckFileExists = false;
            saveFileDialog1.Filter = "MoviePoster License File (*.lic)|*.lic";
            saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            System.Windows.Forms.DialogResult result = saveFileDialog1.ShowDialog();

            if (System.Windows.Forms.DialogResult.OK == result)
            {
                string fileName = saveFileDialog1.FileName;

                exportExsistingLicense(fileName);
            }
        }
    }
}
