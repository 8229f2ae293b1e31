// Plain stand-in for the licence and update client (a licence server is not rebuilt). It always
// refuses: no licence ever loads as valid, activation and check-in fail and no update is offered.
// It makes no key and checks none, and nothing in it lets a start, setting or date pass the check.
using System;
using System.IO;

namespace Registration
{
    // Every name the program's files use. The three files spell the same states differently, so
    // the names for one state share its value.
    public enum LicenseStatus
    {
        None,
        NotFound = None,
        NotLicensed = None,
        LicenseIsInvalid,
        Setup = LicenseIsInvalid,
        ActivationRequired,
        Error,
        ActivationLimitExceeded,
        Licensed,
        LicenseIsGood = Licensed,
        Trial,
        LicenseIsGoodTrial = Trial,
        Expired,
        LicenseIsExpired = Expired,
        TrialExpired,
        TrialPeriodExpired = TrialExpired,
        TrialEnded = TrialExpired
    }

    public class LicenseInfo
    {
        public string RegisteredToEmail { get; set; }
        public string RegisteredToFirstName { get; set; }
        public string RegisteredToLastName { get; set; }
        public string RegistrationCode { get; set; }
        public string machineHash { get; set; }
    }

    public class ProductLicense
    {
        public ProductLicense(LicenseStatus status, string statusReason)
        {
            Status = status;
            StatusReason = statusReason;
            LicenseInfo = new LicenseInfo();
        }

        public LicenseStatus Status { get; private set; }
        public string StatusReason { get; private set; }
        public int TrialDays { get; private set; }
        public int TrialDaysLeft { get; private set; }
        public LicenseInfo LicenseInfo { get; private set; }
    }

    public class ProductLicenseManager
    {
        private const string NoServer = "No licence can be checked or activated: there is no licence server.";

        public ProductLicenseManager(string publicKey)
        {
        }

        // A file that is there is never read as a licence.
        public ProductLicense LoadLicenseFromFile(string path)
        {
            return File.Exists(path) ? new ProductLicense(LicenseStatus.LicenseIsInvalid, NoServer) : new ProductLicense(LicenseStatus.NotFound, "Not Found");
        }

        public ProductLicense LoadLicense(string productName)
        {
            return new ProductLicense(LicenseStatus.NotFound, "Not Found");
        }

        // Nothing is ever saved to the registry, so nothing is found there.
        public ProductLicense LoadLicenseFromRegistry(string vendorName, string productName)
        {
            return new ProductLicense(LicenseStatus.NotFound, "Not Found");
        }

        public void SaveLicenseToFile(string path, ProductLicense license)
        {
        }

        public void SaveLicenseToRegistry(string vendorName, string productName, ProductLicense license)
        {
        }

        public ProductLicense ActivateProduct(string activationBinding, string registrationCode, string firstName, string lastName, string email)
        {
            return new ProductLicense(LicenseStatus.Error, NoServer);
        }

        public bool CheckIn(string registrationCode, string machineHash, string firstName, string lastName, string email, DateTime now, string version)
        {
            return false;
        }

        public static bool isUpdateAvailable(string version)
        {
            return false;
        }

        public static UpdateInfo getUpdateDetails()
        {
            return null;
        }
    }

    public class ProductUpdateManager
    {
        public static UpdateInfo getUpdateDetails()
        {
            return null;
        }
    }

    public class UpdateInfo
    {
        public string Version { get; set; }
        public string DownloadURL { get; set; }
        public string releaseNotes { get; set; }
    }
}
