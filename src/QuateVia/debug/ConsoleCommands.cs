using System;
using System.Collections.Generic;
using System.Text;

namespace Quatevia.debug {
	/// <summary>
	/// The debug console's commands: "help" lists them, "close" closes the console.
	/// ParseCommand runs a typed line and returns the text to show; AutoCompleteCommand completes a command name.
	/// </summary>
	public class ConsoleCommands {
		/// <summary>
		/// Case-insensitive sorted keys make lookup ignore case and make help list names
		/// alphabetically.
		/// </summary>
		private readonly SortedDictionary<string, Func<string[], string>> commands =
			new SortedDictionary<string, Func<string[], string>>(StringComparer.OrdinalIgnoreCase);

		public ConsoleCommands(Action onClose) {
			// Keys are read when help runs, so commands registered later are listed too.
			commands["help"] = args => "Commands: " + string.Join(", ", commands.Keys);
			commands["close"] = args => {
				onClose();
				// Null means nothing is shown.
				return null;
			};
		}

		public string ParseCommand(string input) {
			// A null separator splits on any whitespace and drops empty entries, so "  help   x "
			// gives ["help", "x"].
			string[] words = input.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length == 0) {
				return null;
			}
			Func<string[], string> command;
			if (!commands.TryGetValue(words[0], out command)) {
				return "<color=\"red\">Unknown command " + words[0] + "</color>";
			}
			string[] args = new string[words.Length - 1];
			Array.Copy(words, 1, args, 0, args.Length);
			return command(args);
		}

		/// <summary>
		/// The input with its command name completed as far as the matching commands agree, or null if none matches.
		/// </summary>
		public string AutoCompleteCommand(string input) {
			string prefix = input.TrimStart();
			string completion = null;
			foreach (string name in commands.Keys) {
				if (!name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) {
					continue;
				}
				// "c" matches only "close" and returns it. An empty prefix matches all names and
				// yields their common prefix "". The result keeps the registered name's casing.
				completion = completion == null ? name : CommonPrefix(completion, name);
			}
			return completion;
		}

		private static string CommonPrefix(string a, string b) {
			int length = 0;
			while (length < a.Length && length < b.Length && char.ToLowerInvariant(a[length]) == char.ToLowerInvariant(b[length])) {
				length++;
			}
			return a.Substring(0, length);
		}
	}
}
