// Stand-in for the phone: runs the app on the phone's platform stand-in, shows its screen as text and takes
// the user's touches as commands on standard input, one a line, from a terminal or piped in.
using System;
using System.Collections.Concurrent;
using System.Threading;
using TorsaTo;

namespace ScreenHost
{
    static class Program
    {
        static int Main()
        {
            var lines = new ConcurrentQueue<string>();
            bool ended = false;
            bool piped = Console.IsInputRedirected;
            PhonePlatform.StartApp(() => new App());
            var screen = new Screen();
            Console.Write(screen.Render());
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                    PhonePlatform.Post(() => { });
                }
                ended = true;
                PhonePlatform.Post(() => { });
            }) { IsBackground = true };
            reader.Start();
            while (true)
            {
                if (!piped)
                {
                    Console.Write("> ");
                }
                PhonePlatform.PumpUntil(() => !lines.IsEmpty || ended || PhonePlatform.QuitRequested, TimeSpan.FromDays(1));
                if (!lines.TryDequeue(out var command))
                {
                    return 0;
                }
                if (piped)
                {
                    Console.WriteLine("> " + command);
                }
                var output = screen.Do(command);
                if (output == null || PhonePlatform.QuitRequested)
                {
                    return 0;
                }
                Console.Write(output);
            }
        }
    }
}
