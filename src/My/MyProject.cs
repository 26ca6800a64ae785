using Microsoft.VisualBasic.Devices;

namespace TellyRestore.My
{
    // What the VB compiler makes for My.Application, My.Computer and My.Settings.
    internal static class MyProject
    {
        internal static MyApplication Application { get; } = new MyApplication();

        internal static Computer Computer { get; } = new Computer();
    }

    internal static class MySettingsProperty
    {
        internal static MySettings Settings
        {
            get { return MySettings.Default; }
        }
    }
}
