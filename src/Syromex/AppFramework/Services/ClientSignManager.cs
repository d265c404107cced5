using System;
using System.IO;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// The sign of this machine: a Guid made on first use and kept in ClientSign.dat under
    /// Config.RootFolder, so every process and product of the machine sends the same one. When
    /// the file can't be read or written, the Guid lives for this process only.
    /// </summary>
    internal static class ClientSignManager
    {
        private static readonly object sync = new object();
        private static Guid clientSign;

        public static Guid ClientSignGuid
        {
            get
            {
                lock (sync)
                {
                    if (clientSign == Guid.Empty)
                        clientSign = LoadOrCreate();
                    return clientSign;
                }
            }
        }

        public static string ClientSign
        {
            get { return ClientSignGuid.ToString(); }
        }

        private static Guid LoadOrCreate()
        {
            string path = Path.Combine(Config.RootFolder, "ClientSign.dat");
            Guid sign;
            try
            {
                if (File.Exists(path) && Guid.TryParse(File.ReadAllText(path).Trim(), out sign) && sign != Guid.Empty)
                    return sign;
            }
            catch (Exception ex)
            {
                Loger.Write("Load ClientSign Error: ", ex);
            }
            sign = Guid.NewGuid();
            try
            {
                Directory.CreateDirectory(Config.RootFolder);
                File.WriteAllText(path, sign.ToString());
            }
            catch (Exception ex)
            {
                Loger.Write("Save ClientSign Error: ", ex);
            }
            return sign;
        }
    }
}
