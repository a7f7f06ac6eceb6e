// Stand-in for WebHostWindowsServiceExtensions of Microsoft.AspNetCore.Hosting.WindowsServices
// (the Windows service host). It runs the host as it is, as in console mode, until it is stopped.
namespace Microsoft.AspNetCore.Hosting.WindowsServices
{
    public static class WebHostWindowsServiceExtensions
    {
        /// <summary>
        /// Runs the web host until it is stopped.
        /// </summary>
        public static void RunAsService(this IWebHost host)
        {
            host.Run();
        }
    }
}
