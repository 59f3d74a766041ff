// The host example: one device running the app. Starts the app, then carries out the commands read
// one a line from standard input (see README), printing the screen after each.
using System;
using System.Reflection;
using Android.OS;
using Stubs;

public static class Program
{
    public static void Main()
    {
        Looper.UncaughtException = e => Console.WriteLine("uncaught exception on the main thread: " + e);
        Console.Write(Device.Start(Assembly.Load("Ghost")));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string output = Device.Command(line);
            if (output == null)
            {
                break;
            }
            Console.Write(output);
        }
    }
}
