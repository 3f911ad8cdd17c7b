// Stand-in for an RFID wand or board (a Bluetooth serial reader) speaking the protocol of
// libRFIDBusiness over loopback TCP.
// Usage: RfidReader <port> [wand|board]; then one line at a time on standard input: tag codes
// separated by spaces (the wand reads the first, once for each line; they lie on the board until
// cleared), an empty line or "-" to clear them, "quit" to end.
using System;
using System.Threading;

namespace RfidReader
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port)
                || (args.Length > 1 && args[1] != "wand" && args[1] != "board"))
            {
                Console.Error.WriteLine("usage: RfidReader <port> [wand|board]");
                return 2;
            }
            ReaderStandIn reader = new ReaderStandIn(port, args.Length > 1 && args[1] == "board");
            reader.Log += line => Console.WriteLine(line);
            reader.Start();

            string input;
            while ((input = Console.ReadLine()) != null)
            {
                input = input.Trim();
                if (input == "quit")
                {
                    reader.Stop();
                    return 0;
                }
                if (input.Length == 0 || input == "-")
                    reader.SetTags();
                else
                    reader.SetTags(input.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            }
            // No more input (e.g. started in the background): keep serving until killed.
            Console.WriteLine("end of input, serving until stopped");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
