/// <summary>
/// Builds exception reports and lets the user send them as feedback. ReportException is called
/// directly from Main's catch and, while the hook is installed, for every UI-thread exception. It
/// fills a feedback form with the exception chain, environment details and, once the host has set
/// Configuration, the serialized configuration, and sends the form only if the user confirms. The
/// configuration is kept in a static field shared by all calls.
/// </summary>
internal sealed class ErrorReporter {
        private ErrorReporter() {}

        public static void HookThreadException() {
            System.Windows.Forms.Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(ThreadExceptionHandler);
        }

        public static void UnhookThreadException() {
            // A new delegate to the same static method compares equal to the one added, so this
            // removes the earlier subscription.
            System.Windows.Forms.Application.ThreadException -= new System.Threading.ThreadExceptionEventHandler(ThreadExceptionHandler);
        }

        public static ConfigurationManager Configuration {
            get {
                return ErrorReporter.configuration;
            }
            set {
                ErrorReporter.configuration = value;
            }
        }

        /// <summary>
        /// The form is disposed whether or not the user sends the report.
        /// </summary>
        public static void ReportException(System.Exception exception) {
            FeedbackForm form = new FeedbackForm();
            form.Subject = "Bug Report";
            form.Message = ErrorReporter.FormatException(exception) + ErrorReporter.GetEnvironmentInfo();
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                FeedbackSender.SendFeedback(form.Email, form.Subject, form.Message);
            }
            form.Dispose();
        }

        /// <summary>
        /// Starts with a blank line, then the assembly name and version, the OS version and the
        /// runtime version.
        /// </summary>
        private static string GetEnvironmentInfo() {
            System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            writer.WriteLine();
            writer.WriteLine(typeof(ErrorReporter).Assembly.GetName().Name + " " + typeof(ErrorReporter).Assembly.GetName().Version.ToString());
            writer.WriteLine(System.Environment.OSVersion.ToString());
            writer.WriteLine(".NET Framework " + System.Environment.Version.ToString());
            string text = writer.ToString();
            writer.Close();
            return text;
        }

        /// <summary>
        /// Writes the message, the type name and the stack trace when present, then each inner
        /// exception through recursion. A chain of three exceptions therefore yields three nested
        /// sections.
        /// </summary>
        private static string FormatException(System.Exception exception) {
            System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture);
            writer.WriteLine(exception.Message);
            writer.WriteLine();
            writer.WriteLine(exception.GetType().FullName);
            writer.WriteLine();
            if (exception.StackTrace != null) {
                writer.WriteLine(exception.StackTrace);
                writer.WriteLine();
            }
            if (exception.InnerException != null) {
                writer.WriteLine();
                writer.WriteLine("InnerException:");
                writer.WriteLine();
                writer.WriteLine(ErrorReporter.FormatException(exception.InnerException));
            }
            if (ErrorReporter.configuration != null) {
                // The configuration is saved into a memory stream, which is rewound to the start
                // so the reader gets the whole text.
                System.IO.MemoryStream stream = new System.IO.MemoryStream();
                ErrorReporter.configuration.Save(stream);
                stream.Position = 0L;
                System.IO.StreamReader reader = new System.IO.StreamReader(stream);
                writer.WriteLine(reader.ReadToEnd());
                reader.Close();
                stream.Close();
            }
            string text = writer.ToString();
            writer.Close();
            return text;
        }

        private static void ThreadExceptionHandler(object sender, System.Threading.ThreadExceptionEventArgs e) {
            ReportException(e.Exception);
        }

        private static ConfigurationManager configuration = null;
    }
