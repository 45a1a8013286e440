// The start: runs the app on the phone stand-in (stubs/), then reads one command a line from
// standard input until it ends or the app closes. An argument token=NAME or FileId=NAME starts
// the app as the Photos hub does, with the media library's picture NAME.
using System;
using System.Globalization;
using System.IO;
using Stubs;

namespace Symmetry_You.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Run(args, Console.In);
        }

        public static void Run(string[] args, TextReader input)
        {
            Handset.Start<App>(args.Length > 0 ? "?" + args[0] : "");
            for (string line; Handset.Running && (line = input.ReadLine()) != null;)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                string rest = line.Trim().Substring(words[0].Length).Trim();
                try
                {
                    switch (words[0])
                    {
                        case "tap": Handset.Tap(rest); break;
                        case "button": Handset.Button(rest); break;
                        case "back": Handset.Back(); break;
                        case "answer": Handset.Answer(rest == "cancel"); break;
                        case "photo": Handset.Photo(rest == "cancel" ? null : rest); break;
                        case "drag": Handset.Drag(words[1], Number(words[2]), Number(words[3])); break;
                        case "pinch": Handset.Pinch(words[1], Number(words[2]), Number(words[3])); break;
                        case "turn": Handset.Turn(rest == "landscape"); break;
                        case "show": Console.WriteLine(Handset.Describe(rest)); break;
                        default: throw new ArgumentException("Unknown command " + words[0]);
                    }
                }
                catch (Exception e) when (e is ArgumentException || e is InvalidOperationException || e is IOException
                    || e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.Error.WriteLine(e.Message);
                }
            }
        }

        private static double Number(string text)
        {
            return double.Parse(text, CultureInfo.InvariantCulture);
        }
    }
}
