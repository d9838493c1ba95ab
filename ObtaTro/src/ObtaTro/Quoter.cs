/*
 * Encodes strings so they contain only ASCII letters, digits, '.', '/', '-' and '_'. quote returns
 * a string with any other character as the marker "YJPQUOTED" followed by two lowercase hex digits
 * per UTF-8 byte. unquote reverses this and returns its input unchanged when the marker is
 * missing, the hex part has odd length or any digit is invalid.
 */
using System;
using System.IO;
using System.Text;

namespace ObtaTro {
    public static class Quoter {

        public static string unquote(string quotedString) {
            if (!quotedString.StartsWith("YJPQUOTED")) {
                return quotedString;
            }
            string s = quotedString.Substring("YJPQUOTED".Length);
            if (s.Length%2 != 0) {
                return quotedString;
            }
            byte[] array = new byte[s.Length/2];
            for (int i = 0; i < s.Length/2; i++) {
                int a = decodeHexChar(s[i*2]);
                int b = decodeHexChar(s[i*2+1]);
                if (a == -1 || b == -1) {
                    return quotedString;
                }
                // Example: "c3" gives 12*16 + 3 = 195, one byte of a multi-byte UTF-8 sequence.
                array[i] = (byte) (a*16 + b);
            }
            return Encoding.UTF8.GetString(array);
        }

        private static int decodeHexChar(char ch) {
            if (ch >= '0' && ch <= '9') {
                return ch - '0';
            }
            if (ch >= 'a' && ch <= 'f') {
                return ch - 'a' + 10;
            }
            if (ch >= 'A' && ch <= 'F') {
                return ch - 'A' + 10;
            }
            return -1;
        }

        public static string quote(string original) {
            if (!containsCharactersToQuote(original)) {
                return original;
            }

            StringBuilder result = new StringBuilder();
            byte[] bytes = Encoding.UTF8.GetBytes(original);
            result.Append("YJPQUOTED");
            foreach (byte b in bytes) {
                // Convert.ToString omits the leading zero, so byte 0x0A yields "a" and is padded
                // to "0a" to keep two digits per byte.
                string s = Convert.ToString(b & 0xFF, 16);
                if (s.Length == 1) result.Append('0');
                result.Append(s);
            }
            return result.ToString();
        }

        public static string quote(FileInfo file) {
            return quote(file.FullName);
        }

        /// <summary>
        /// An empty string has nothing to quote and returns false.
        /// </summary>
        public static bool containsCharactersToQuote(string str) {
            foreach (char c in str) {
                if (c == '.' || c == '/' || c == '-' || c == '_') {
                } else if (c >= 'a' && c <= 'z') {
                } else if (c >= 'A' && c <= 'Z') {
                } else if (c >= '0' && c <= '9') {
                } else {
                    return true;
                }
            }
            return false;
        }

    }

}
