// A stand-in for the IOTPlatform server (which commands the farm's machines): the program.
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;

namespace StubServer
{
    public static class Program
    {
        /// <summary>
        /// Listens on 127.0.0.1 at 5001 (API and hub), 5006, 6021, 7003, 7004 and 8005,
        /// or on the URLs given as arguments. Stops on Ctrl+C.
        /// </summary>
        public static async Task Main(string[] args)
        {
            var app = ServerHost.Create(args);
            await app.StartAsync();
            System.Console.WriteLine("IOTPlatform server stand-in listening on " + string.Join(", ", app.Urls));
            await app.WaitForShutdownAsync();
        }
    }
}
