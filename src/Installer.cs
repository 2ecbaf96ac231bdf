/*
 * Starts the installed application with elevation once installation has committed. The installer
 * runner finds this class through RunInstaller. OnCommitted builds the executable path from the
 * folder holding this assembly and makes that folder the current directory. It then starts the
 * executable through the shell with the runas verb, and any failure is shown in a message box
 * instead of propagating out of the installer.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace NIDV
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            InitializeComponent();
        }

        protected override void OnCommitted(IDictionary savedState)
        {
            base.OnCommitted(savedState);
            try
            {
                // GetDirectoryName returns the folder without a trailing separator, so
                // APPLICATION_EXE has to begin with its own separator.
                var apppath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + NIDV.Infrastructure.Globals.App.APPLICATION_EXE;
                Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

                var info = new ProcessStartInfo(apppath)
                {
                    UseShellExecute = true,
                    LoadUserProfile = true,
                    Verb = "runas"
                };
                var pr = new Process { StartInfo = info };
                pr.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was an error when starting application.\n" + ex.Message);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
    }
}
