/*
 * Shows a license together with any validation failures, and lets the user export a hardware-ID
 * request or import a license file. The constructor fills License and ValidationFailures before
 * InitializeComponent and makes the window its own DataContext, so the XAML bindings find both
 * when they load. Importing loads the chosen file and validates it against this machine. Only a
 * license with no failures is copied to a fixed path under the common application data folder,
 * replacing any earlier copy there.
 */
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Microsoft.Win32;
using DRADANIX.Licensing;
using License = DRADANIX.Licensing.License;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace LogFileViewer.Controls
{
    /// <summary>
    /// Interaction logic for LicensingWindow.xaml
    /// </summary>
    public partial class LicensingWindow : Window
    {
        public License License { get; private set; }

        public ObservableCollection<IValidationFailure> ValidationFailures { get; private set; }

        /// <summary>
        /// failures is enumerated up to three times (two Any calls and the loop), so a lazily built
        /// sequence is evaluated again each time.
        /// </summary>
        public LicensingWindow(License license, IEnumerable<IValidationFailure> failures = null)
        {
            this.License = license;

            this.ValidationFailures = new ObservableCollection<IValidationFailure>();

            if (failures != null &&
                failures.Any() == true)
            {
                // Any failure at all marks the shown customer as unlicensed.
                License.Customer.Name = "Unlicensed";

                foreach (var failure in failures)
                {
                    ValidationFailures.Add(failure);
                }
            }

            DataContext = this;

            InitializeComponent();

            // ValidationErrorDisplay exists only after InitializeComponent, so it can only be
            // hidden after that call; a null or empty failure list hides it.
            if (failures == null ||
                failures.Any() == false)
            {
                ValidationErrorDisplay.Visibility = Visibility.Collapsed;
            }

        }

        private void btnDialogOk_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnSaveHardwareID_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dialog = new SaveFileDialog { Filter = Properties.Resources.HardwareIDFilter };

            if (dialog.ShowDialog() == true)
            {
                // The request carries only the fixed unique identifier and this machine's hardware
                // ID, which are the same values the import check requires.
                License license = License.New().WithUniqueIdentifier(new Guid("{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}")).WithHardwareID(ComputerHardwareID.GetHardwareID()).Create();

                using (Stream stream = dialog.OpenFile())
                {
                    license.Save(stream);
                }
            }
        }

        private void btnImportLicense_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog { Filter = Properties.Resources.LicenseFileFilter };

            if (dialog.ShowDialog() == true)
            {
                try
                {
                    //Load License File
                    string licenseText = File.ReadAllText(dialog.FileName);
                    License license = License.Load(licenseText);

                    //Validated License
                    List<IValidationFailure> failures = license.Validate()
                        .ExpirationDate().When(lic => lic.Type == LicenseType.Trial)
                        .And()
                        .Signature(Properties.Resources.PublicKey)
                        .And()
                        .HardwareID(ComputerHardwareID.GetHardwareID())
                        .And()
                        .UniqueID("{4AAA6408-29DB-42E7-9F31-D0CE1A95D057}")
                        .AssertValidLicense().ToList();

                    if (!failures.Any())
                    {
                        //Move License File
                        string filename = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "CaldeTia", "Log Viewer", "license.lic");

                        // CreateDirectory creates any missing folders and does nothing when they
                        // already exist.
                        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(filename));

                        // File.Copy without overwrite throws when the target exists, so an earlier
                        // license is deleted first.
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }

                        File.Copy(dialog.FileName, filename);

                        MessageBox.Show(Properties.Resources.ValidLicenseMessage);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.InvalidLicenseMessage);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(ex);

                    MessageBox.Show(Properties.Resources.InvalidLicenseMessage);
                }
            }
        }
    }
}
