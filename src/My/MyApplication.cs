/*
 * Starts the program with Windows authentication, saves settings on exit and ends once the main
 * form closes. Main runs the shared MyProject.Application instance, which builds fRestore as that
 * main form.
 */
using System;
using Microsoft.VisualBasic.ApplicationServices;

namespace TellyRestore.My
{
    // The start that the VB compiler makes from the project's application settings.
    internal class MyApplication : WindowsFormsApplicationBase
    {
        public MyApplication() : base(AuthenticationMode.Windows)
        {
            SaveMySettingsOnExit = true;
            ShutdownStyle = ShutdownMode.AfterMainFormCloses;
        }

        [STAThread]
        internal static void Main(string[] args)
        {
            MyProject.Application.Run(args);
        }

        protected override void OnCreateMainForm()
        {
            MainForm = new fRestore();
        }
    }
}
