/// <summary>
/// Posts feedback as a URL-encoded form with the fields source, email, subject and message, where
/// source is this assembly's full name. Each value is XML-escaped, converted to UTF-8 bytes and
/// percent-encoded by UrlEncode using IsSafe, and the body is sent as ASCII.
/// </summary>
internal sealed class FeedbackSender {

        private FeedbackSender() {}

        public static void SendFeedback(string email, string subject, string message) {
            try {
                string source = Encode(typeof(FeedbackSender).Assembly.FullName);
                // A null value encodes to null, and string concatenation turns it into nothing,
                // giving "&email=" for a missing email.
                email = Encode(email);
                subject = Encode(subject);
                message = Encode(message);
                System.IO.StringWriter writer = new System.IO.StringWriter();
                writer.Write("source=" + source);
                writer.Write("&email=" + email);
                writer.Write("&subject=" + subject);
                writer.Write("&message=" + message);
                writer.Close();
                System.Net.WebRequest request = System.Net.WebRequest.Create("http://feedback.example/dotnet/feedback.aspx");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                byte[] data = System.Text.Encoding.ASCII.GetBytes(writer.ToString());
                request.ContentLength = data.Length;
                System.IO.Stream stream = request.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                // The response is not read, only closed, which frees its connection for the next
                // send. Any network or HTTP failure is shown in a message box and does not propagate.
                request.GetResponse().Close();
            }
            catch(System.Exception exception) {
                System.Windows.Forms.MessageBox.Show(exception.Message, ".NET Reflector");
            }
        }

        private static string Encode(string value) {
            if (value != null) {
                value = EscapeXml(value);
                // Escaping is done before encoding. For example, "a&b" becomes "a&amp;b" and then
                // "a%26amp%3bb".
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(value);
                byte[] encoded = FeedbackSender.UrlEncode(bytes, 0, bytes.Length);
                return System.Text.Encoding.ASCII.GetString(encoded);
            }
            return null;
        }

        /// <summary>
        /// Works in two passes: the first counts, the second writes. The output length is count
        /// plus two per unsafe byte, because a space stays one byte and an unsafe byte becomes
        /// three. For "a b;" that is 4 + 1×2 = 6 bytes. When nothing needs encoding, the input
        /// array itself is returned.
        /// </summary>
        private static byte[] UrlEncode(byte[] bytes, int offset, int count) {
            int spaces = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++) {
                // Each UTF-8 byte of a non-ASCII character is 0x80 or higher and falls outside
                // IsSafe, so it is escaped on its own; é becomes two escaped triples.
                char ch = (char)bytes[offset + i];
                if (ch == ' ') {
                    spaces++;
                }
                else if (!FeedbackSender.IsSafe(ch)) {
                    unsafeCount++;
                }
            }
            if (spaces == 0 && unsafeCount == 0) {
                return bytes;
            }
            byte[] result = new byte[count + unsafeCount * 2];
            int position = 0;
            for (int i = 0; i < count; i++) {
                byte value = bytes[offset + i];
                char ch = (char)value;
                if (FeedbackSender.IsSafe(ch)) {
                    result[position++] = value;
                }
                else if (ch == ' ') {
                    result[position++] = 43;
                }
                else {
                    // X2 gives two uppercase hex digits, padded with a leading zero.
                    string hex = value.ToString("X2");
                    result[position++] = 37;
                    result[position++] = (byte)hex[0];
                    result[position++] = (byte)hex[1];
                }
            }
            return result;
        }

        /// <summary>
        /// Letters, digits and eight punctuation marks count as safe. Space is not safe here; the
        /// caller handles it separately.
        /// </summary>
        private static bool IsSafe(char ch) {
            if ((ch >= 'a' && ch <= 'z') || (ch >= 'A' && ch <= 'Z') || (ch >= '0' && ch <= '9')) {
                return true;
            }
            switch (ch) {
            case '-':
            case '_':
            case '.':
            case '!':
            case '*':
            case '\\':
            case '(':
            case ')':
                return true;
            }
            return false;
        }

        private static string EscapeXml(string value) {
            // & is replaced first so that the ampersands added by the later replacements are not
            // escaped a second time.
            value = value.Replace("&", "&amp;");
            value = value.Replace("<", "&lt;");
            value = value.Replace(">", "&gt;");
            value = value.Replace("'", "&apos;");
            value = value.Replace("\"", "&quot;");
            return value;
        }
    }
