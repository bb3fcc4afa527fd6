// Stand-in for the game's server (the conversational agent and the game's records), written for
// running the game here. Usage: ChatbotServer [baseUrl], default http://127.0.0.1:8000/chatbot/.
using System.Runtime.InteropServices;

namespace ChatbotServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:8000/chatbot/";
            if (!baseUrl.EndsWith("/")) baseUrl += "/";

            using var stop = new ManualResetEventSlim(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); });

            using var server = new Server(baseUrl);
            try { server.Start(); }
            catch (System.Net.HttpListenerException e) { Console.Error.WriteLine("Cannot listen on " + baseUrl + ": " + e.Message); return 1; }
            Console.WriteLine("Listening on " + baseUrl);
            stop.Wait();
            server.Stop();
            Console.WriteLine("Stopped");
            return 0;
        }
    }
}
