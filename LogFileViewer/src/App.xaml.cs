using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using DRADANIX.Licensing;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogFileViewer
{
    /// <summary>
    /// Starts the program: checks the installed licence and opens the main window.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The licence is read from where LicensingWindow puts an imported one and is checked with
        /// the same chain. A missing or failing licence is replaced by a blank one, which has no
        /// product features, so the program runs at the Standard level; its failures are passed on
        /// so the Licensing window shows why.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The trace listener in App.config writes here, but does not create the folder.
            Directory.CreateDirectory(@"C:\Dorlezo\LogViewer logfiles");
            string filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "CaldeTia", "Log Viewer", "license.lic");
            License license = License.New().Create();

            try
            {
                if (File.Exists(filename))
                    license = License.Load(File.ReadAllText(filename));
            }
            catch (Exception ex)
            {
                // An unreadable file is checked as the blank licence, which fails the chain.
                ExceptionManager.Publish(ex);
            }

            List<IValidationFailure> failures = license.Validate()
                .ExpirationDate().When(lic => lic.Type == LicenseType.Trial)
                .And()
                .Signature(LogFileViewer.Properties.Resources.PublicKey)
                .And()
                .HardwareID(ComputerHardwareID.GetHardwareID())
                .And()
                .UniqueID("{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}")
                .AssertValidLicense().ToList();

            if (failures.Any())
                license = License.New().Create();

            new MainWindow(license, failures).Show();
        }
    }
}
