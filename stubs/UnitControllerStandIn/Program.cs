// Stand-in for the unit controller (a device that can't be had here), used to run the program and
// its tests without one. This is its command line: it plays the unit on a serial port until stdin
// closes or Ctrl+C.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;

namespace BelroLia.Stubs.UnitController
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: UnitControllerStandIn <port> <gid-table.csv> [alarm code ...]");
                return 2;
            }
            var alarms = new List<int>();
            for (int i = 2; i < args.Length; i++)
            {
                int code;
                if (!int.TryParse(args[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out code) || code < 0 || code > 255)
                {
                    Console.Error.WriteLine("alarm code must be 0..255: " + args[i]);
                    return 2;
                }
                alarms.Add(code);
            }

            UnitController unit;
            try
            {
                unit = new UnitController(args[1], alarms);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                Console.Error.WriteLine("cannot read the GID table: " + ex.Message);
                return 1;
            }
            using (unit)
            using (var done = new ManualResetEventSlim(false))
            {
                try
                {
                    unit.Start(args[0]);
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
                {
                    Console.Error.WriteLine("cannot open " + args[0] + ": " + ex.Message);
                    return 1;
                }
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    done.Set();
                };
                var stdin = new Thread(() =>
                {
                    while (Console.In.ReadLine() != null)
                    {
                    }
                    done.Set();
                }) { IsBackground = true };
                stdin.Start();

                Console.WriteLine("ready " + args[0]);
                Console.Out.Flush();
                done.Wait();
            }
            return 0;
        }
    }
}
