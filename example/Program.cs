using System;

namespace Example
{
    /// <summary>The program's start: `dotnet run --project example -- [--dt S] ITEM...` (see README, "The host").</summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                Console.Write(Host.Run(args));
                return 0;
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
        }
    }
}
