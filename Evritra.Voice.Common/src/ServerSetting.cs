using Microsoft.Win32;

namespace Evritra.Voice.Common
{
    /// <summary>
    /// Which cloud the program talks to: the test (PVT) servers when the machine's product key
    /// holds Server = "PVT", else the production servers.
    /// </summary>
    public static class ServerSetting
    {
        public static bool IsPVT()
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistryManager.ProductKey, false))
                {
                    return "PVT".Equals(key?.GetValue("Server") as string);
                }
            }
            catch
            {
                return false;
            }
        }
    }
}
