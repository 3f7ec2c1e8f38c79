// Stand-in for the PAX payment terminal (a device), for runs and tests on this machine.
// Usage: PaxTerminal.exe PORT [BATCHCLOSE_RESULTCODE [MESSAGE]]
// Listens on 127.0.0.1 at PORT (0 takes a free one), prints each request line it receives and
// answers "ResultCode|Message": INIT with 000000, BATCHCLOSE with the code and message given
// (000000 and OK unless told otherwise).
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace PaxTerminal
{
    static class Program
    {
        static void Main(string[] args)
        {
            string batchCloseAnswer = (args.Length > 1 ? args[1] : "000000") + "|" + (args.Length > 2 ? args[2] : "OK");
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("Listening on " + listener.LocalEndpoint);
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    string request = new StreamReader(stream).ReadLine() ?? "";
                    Console.WriteLine("Request: " + request);
                    string transType = request.Split('|')[0];
                    string answer = transType == "INIT" ? "000000|OK" : transType == "BATCHCLOSE" ? batchCloseAnswer : "100001|UNKNOWN TRANS TYPE";
                    new StreamWriter(stream) { AutoFlush = true }.WriteLine(answer);
                }
            }
        }
    }
}
