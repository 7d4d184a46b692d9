using System;
using IXVEVO.SCCM.HPSMInterface.Resources;

namespace Example
{
    public static class Program
    {
        /// <summary>
        /// Prints the display text of the key in the first argument, in the format of the second
        /// argument when one is given.
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine(args.Length > 1 ? MUIManager.Instance.GetString(args[0], args[1]) : MUIManager.Instance.GetString(args[0]));
        }
    }
}
