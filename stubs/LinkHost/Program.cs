// Stand-in for the link server: it keeps one DiceSelectionLinkData and hands it each message file, in order.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace ZenraTec
{
    public class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("Usage: LinkHost <data folder> <message.json>...");
                return;
            }

            // The plug-in appends file names to the folder's path
            String dataFolder = Path.TrimEndingDirectorySeparator(Directory.CreateDirectory(args[0]).FullName) + Path.DirectorySeparatorChar;

            ILinkData linkData = new DiceSelectionLinkData();
            for (int i = 1; i < args.Length; i++)
            {
                linkData.ProcessData(JsonConvert.DeserializeObject<Dictionary<String, dynamic>>(File.ReadAllText(args[i])), dataFolder);
            }
        }
    }
}
