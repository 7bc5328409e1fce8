/*
 * Parses each command-line argument as an IP range and prints the IsIpInRange condition built over
 * the ClientIP string variable. If the argument cannot be parsed, the exception message is printed
 * instead.
 */
using System;
using Obrotro.GroupPolicy.Utilities;

namespace Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            foreach (string range in args)
            {
                try
                {
                    byte[] start, end;
                    IPRange.Parse(range, out start, out end);
                    Console.WriteLine(range + ": " + Expr.IsIpInRange(Expr.StringVar("ClientIP"), start, end));
                }
                catch (Exception e)
                {
                    Console.WriteLine(range + ": " + e.Message);
                }
            }
        }
    }
}
