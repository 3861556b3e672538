using System;

namespace VillageFarming.Example
{
    public static class Program
    {
        /// <summary>One command a line on standard input; see the README for the commands.</summary>
        public static void Main()
        {
            var host = new ExampleHost();
            Console.Write(host.Run("status"));
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.Write(host.Run(line));
            }
        }
    }
}
