using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Ghost.Tests
{
    /// <summary>
    /// One device: the host example in a child process with its own HOME, talking to the other devices of the same
    /// test through a shared Firebase replacement folder. Commands are typed as a user would; each returns the screen.
    /// </summary>
    public sealed partial class Device : IDisposable
    {
        private readonly Process process;
        public readonly string Home;
        public string Last { get; private set; }

        public Device(string store, string home = null)
        {
            Home = home ?? Directory.CreateTempSubdirectory("ghost-home-").FullName;
            var info = new ProcessStartInfo("dotnet", "\"" + typeof(Program).Assembly.Location + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.Environment["HOME"] = Home;
            info.Environment["GHOST_FIREBASE_DIR"] = store;
            process = Process.Start(info);
            Last = Read();
        }

        /// <summary>A new empty Firebase replacement folder for the devices of one test.</summary>
        public static string NewStore() => Directory.CreateTempSubdirectory("ghost-store-").FullName;

        public string Do(string command)
        {
            process.StandardInput.WriteLine(command);
            process.StandardInput.Flush();
            return Last = Read();
        }

        /// <summary>Lets the device run until its screen matches the pattern, at most the given seconds.</summary>
        public string WaitFor(string pattern, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            var screen = Do("screen");
            while (!Regex.IsMatch(screen, pattern))
            {
                if (DateTime.UtcNow > until)
                    throw new TimeoutException("no /" + pattern + "/ on the screen:\n" + screen);
                screen = Do("wait 200");
            }
            return screen;
        }

        /// <summary>The number the last screen gave the line matching the pattern, e.g. Number("Button \"OK\"").</summary>
        public int Number(string pattern)
        {
            foreach (var line in Last.Split('\n'))
            {
                var match = Regex.Match(line, @"\[(\d+)\]");
                if (match.Success && Regex.IsMatch(line, pattern))
                    return int.Parse(match.Groups[1].Value);
            }
            throw new InvalidOperationException("no numbered /" + pattern + "/ on the screen:\n" + Last);
        }

        public string Tap(string pattern) => Do("tap " + Number(pattern));

        /// <summary>First start: Start, then the ID dialog closed; returns the new ID on the main screen.</summary>
        public string CreateID()
        {
            Tap("start_button");
            var id = Regex.Match(WaitFor("CREATED ID"), "TextView \"([A-Z0-9]{6})\"").Groups[1].Value;
            Tap("close_button");
            WaitFor("== PeersActivity");
            return id;
        }

        /// <summary>Two new devices on one store, each with its ID; B invited A and A accepted.</summary>
        public static (Device a, string idA, Device b, string idB) Connected()
        {
            var store = NewStore();
            var a = new Device(store);
            var b = new Device(store);
            var idA = a.CreateID();
            var idB = b.CreateID();
            b.Invite(idA);
            a.WaitFor("YesNoDialog");
            a.Tap("\"Yes\"");
            b.WaitFor("accepted the invitation");
            b.Tap("\"OK\"");
            return (a, idA, b, idB);
        }

        public string Invite(string id)
        {
            Tap("@add");
            return Do("type " + Number("EditText") + " " + id);
        }

        private string Read()
        {
            var text = new StringBuilder();
            var reading = process.StandardOutput.ReadLineAsync();
            while (reading.Wait(TimeSpan.FromSeconds(60)))
            {
                var line = reading.Result;
                if (line == null)
                    return text.ToString();
                text.AppendLine(line);
                if (line.StartsWith("notifications: "))
                    return text.ToString();
                reading = process.StandardOutput.ReadLineAsync();
            }
            throw new TimeoutException("the device did not answer:\n" + text);
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    process.StandardInput.WriteLine("quit");
                    if (!process.WaitForExit(5000))
                        process.Kill();
                }
            }
            catch (Exception) { }
            process.Dispose();
        }
    }
}
