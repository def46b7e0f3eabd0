using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DebatesServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;
using MiviVio;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MiviVio.Tests
{
    /// <summary>
    /// The app started on the phone stand-in, on a fresh SQLite file, against the debates server stand-in on loopback
    /// over the data file the test names.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        public static readonly string Scratch = Directory.Exists("/dev/shm") ? "/dev/shm" : Path.GetTempPath();
        readonly WebApplication server;
        readonly string folder = Path.Combine(Scratch, "mivivio-" + Guid.NewGuid());

        public PhoneSession(string dataFile = "debates.json", string answers = "", string storeVersion = null)
        {
            server = Server.Build(new[] { "--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning", Path.Combine(AppContext.BaseDirectory, dataFile) });
            server.Start();
            Address = server.Urls.First() + "/";
            App.DebatesAddress = App.ArchiveAddress = Address;
            CrossConnectivity.Current.IsConnected = true;
            CrossLatestVersion.Current.StoreVersion = storeVersion;
            Phone = new Phone.Phone(folder, new StringReader(answers), TextWriter.Null);
            Screen = Phone.Start();
        }

        public string Address { get; }
        public Phone.Phone Phone { get; }
        public string Screen { get; private set; }

        /// <summary>A typed command; each line of answers answers one alert it raises.</summary>
        public string Do(string command, string answers = "")
        {
            Phone.Input = new StringReader(answers);
            return Screen = Phone.Command(command);
        }

        /// <summary>The numbered rows the screen shows for a list.</summary>
        public string[] Rows(string list)
        {
            var shown = Regex.Match(Screen, "^" + list + ": .*\n((?:  .*\n)*)", RegexOptions.Multiline).Groups[1].Value;
            return shown.Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(r => r.Trim()).ToArray();
        }

        public void Dispose()
        {
            Phone.Dispose();
            server.StopAsync().Wait();
            Directory.Delete(folder, true);
        }
    }
}
