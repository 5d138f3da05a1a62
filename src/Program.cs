/*
 * Polls a web page every 15 seconds, pulls each entry's ID, name and text out with one regex, and
 * writes entries newer than any already saved to numbered text files in a folder it empties at
 * startup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace APPME
{
    class Program
    {
        static void Main(string[] args)
        {
			// Group 1 is the numeric ID, group 2 the quoted name, and group 3 the span body; lazy
			// quantifiers keep each match within one entry.
			Regex rx = new Regex(@"entryID([0-9]*)[\s\S]*?toUmane\('(.*?)'\)[\s\S]*?messageChatMess\"">([\s\S]*?)<\/span>\n");
			WebClient client = new WebClient();
			client.Encoding = Encoding.UTF8;
			String path = @".\gamedata\messages\";
			String[] files = Directory.GetFiles(path);
			foreach (String tempFile in files)
			{
				File.Delete(tempFile);
			}
			uint fileNumber = 1;
			uint lastID = 0;
			while (true)
			{
				// A failed download reads as a page with no entries; the next tick tries again.
				string txt = string.Empty;
				try
				{
					txt = client.DownloadString("http://ap-pro.ru/gb/");
				}
				catch (WebException)
				{
				}
				MatchCollection matches = rx.Matches(txt);
				if (matches.Count == 0)
				{
					Console.Write("RegExp is failed :( But... ");
				}
				else
				{
					var messagesOrdered = new SortedList<uint, string>();
					foreach (Match match in matches)
					{
						GroupCollection groups = match.Groups;
						txt = groups[3].Value;
						txt = Regex.Replace(txt, "<[^>]+>", string.Empty);
						// Keying by ID sorts the output ascending and lets a repeated ID overwrite
						// the earlier text.
						messagesOrdered[uint.Parse(groups[1].Value)] = String.Format("{0}: {1}.", groups[2].Value, txt);
					}
					foreach (KeyValuePair<uint, string> pair in messagesOrdered)
					{
						// With lastID 40 and IDs 39, 41 and 42, only 41 and 42 get files, so
						// entries seen on earlier polls are skipped.
						if (pair.Key > lastID)
						{
							lastID = pair.Key;
							File.WriteAllText(path + fileNumber + ".txt", pair.Value, Encoding.GetEncoding(1251));
							++fileNumber;
						}
					}
				}
				Thread.Sleep(15000);
				Console.WriteLine("Tick");
			}
        }
    }
}
