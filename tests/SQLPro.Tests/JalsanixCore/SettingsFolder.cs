using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace SQLPro.Tests.JalsanixCore
{
    // The settings files (licence, recent files) live under the ApplicationData folder; the tests
    // give it a fresh folder of their own before any code asks for it, and remove it at the end.
    internal static class SettingsFolder
    {
        [ModuleInitializer]
        internal static void UseTemporaryFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "sqlpro-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => Directory.Delete(folder, true);
        }
    }
}
