/*
 * Starts the license web service on Kestrel, serving HTTPS on port 6781 on all addresses. It uses
 * LicenseChecker's server certificate and allows TLS 1.0 through 1.2. With a debugger attached, or
 * with --debug or --console, it runs in the console with the working directory as content root.
 * Otherwise it runs as a Windows service rooted in a folder under the common application data
 * folder. Startup then sets up logging and MVC.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.WindowsServices;
using System.IO;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using System.Diagnostics;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Server.Kestrel.Core;

namespace Common.LicenseService
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var debugMode = Debugger.IsAttached || args.Contains("--debug") || args.Contains("--console");

            string currentDirectory = Directory.GetCurrentDirectory();
            if (!debugMode)
            {
                // As a service, the content root is fixed to this data folder instead of the
                // working directory. That is where appsettings.json and the web root read by
                // LicenseChecker are found.
                currentDirectory = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
                currentDirectory = Path.Combine(currentDirectory, "TELVATEC GmbH", "LicenseService");
            }
            var host = new WebHostBuilder()
                        .UseKestrel(options =>
                        {
                            options.ConfigureHttpsDefaults(config =>
                            {
                                config.ServerCertificate = LicenseChecker.ServerCertificate;
                                config.SslProtocols = SslProtocols.Tls | SslProtocols.Tls11 | SslProtocols.Tls12;
                            });
                        })
                        .UseContentRoot(currentDirectory)
                        .UseIISIntegration()
                        .UseUrls("https://*:6781")
                        .UseStartup<Startup>()
                        .Build();

            if (debugMode)
            {
                // Run blocks until the console host shuts down. RunAsService hands the host to the
                // Windows service manager instead.
                host.Run();
            }
            else
            {
                host.RunAsService();
            }
        }

        static bool ValidateClientCertificate(X509Certificate2 arg1, X509Chain arg2, SslPolicyErrors arg3)
        {
            return arg3 == SslPolicyErrors.None;
        }
    }
}
