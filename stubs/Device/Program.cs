// Stand-in for the phone: a console that starts the app and reads the user's commands from standard input.
using System;

namespace StubDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            using (var phone = new Phone())
            {
                Console.Write(phone.Start());
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    Console.WriteLine("> " + line);
                    Console.Write(phone.Run(line));
                }
            }
        }
    }
}
