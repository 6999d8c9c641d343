/// <summary>
/// Parses the process command line into value lists keyed by switch name, skipping the executable
/// path. A switch starts with / or -, its name is lowercased, and its value follows the first
/// colon. A bare argument is stored under the empty key. For example, "a.dll /Member:X b.dll -?"
/// gives "" → [a.dll, b.dll], "member" → [X] and "help" → [""].
/// </summary>
internal sealed class CommandLineArguments {
        private System.Collections.IDictionary arguments = new System.Collections.Hashtable();

        public CommandLineArguments() {
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 1; i < args.Length; i++) {
                string arg = args[i];
                string key = string.Empty;
                string value = string.Empty;
                if (arg[0] != '/' && arg[0] != '-') {
                    value = arg;
                }
                else {
                    // Only the first colon splits, so /member:A:B keeps the value A:B. A switch
                    // without a colon gets an empty value.
                    int index = arg.IndexOf(':');
                    if (index == -1) {
                        key = arg.Substring(1).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        if (key == "?") {
                            key = "help";
                        }
                    }
                    else {
                        key = arg.Substring(1, index - 1).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                        value = arg.Substring(index + 1);
                    }
                }
                // A repeated key appends to its existing list instead of replacing it.
                System.Collections.ArrayList values = (System.Collections.ArrayList)this.arguments[key];
                if (values == null) {
                    values = new System.Collections.ArrayList();
                    this.arguments.Add(key, values);
                }
                values.Add(value);
            }
        }

        /// <summary>
        /// Returns null when the key is absent and throws InvalidOperationException when the key
        /// occurs more than once, as with /help /help.
        /// </summary>
        public string GetArgument(string key) {
            System.Collections.ArrayList values = (System.Collections.ArrayList)this.arguments[key];
            if (values != null) {
                if (values.Count != 1) {
                    throw new System.InvalidOperationException();
                }
                return (string)values[0];
            }
            return null;
        }

        public string[] GetArguments(string key) {
            System.Collections.ArrayList values = (System.Collections.ArrayList)this.arguments[key];
            if (values != null) {
                string[] result = new string[values.Count];
                values.CopyTo(result, 0);
                return result;
            }
            return null;
        }
    }
