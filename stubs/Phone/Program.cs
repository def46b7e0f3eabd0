// Stand-in for the phone: starts the app on a text screen and takes typed commands (see Phone.cs).
using System;
using System.IO;
using MiviVio;

namespace Phone
{
    public static class Program
    {
        public static void Main()
        {
            var server = Environment.GetEnvironmentVariable("DEBATES_SERVER");
            if (!string.IsNullOrEmpty(server))
            {
                App.DebatesAddress = App.ArchiveAddress = server.TrimEnd('/') + "/";
            }
            var phone = new Phone(Path.Combine(AppContext.BaseDirectory, "data"), Console.In, Console.Out);
            phone.Start();
            string line;
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                phone.Command(line);
            }
        }
    }
}
