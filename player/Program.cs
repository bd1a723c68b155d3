using System;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The start: dotnet run --project player [saveFolder]. Each line on standard input is an action.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var driver = new Driver();
            driver.Start(args.Length > 0 ? args[0] : "save");
            string line;
            while (driver.Running && !PlayerLoop.QuitRequested && (line = Console.ReadLine()) != null)
            {
                driver.Execute(line);
            }
            driver.Quit();
            return 0;
        }
    }
}
