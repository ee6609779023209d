/*
 * String extension helpers for JSON and XML serialization to strings and files, localization
 * lookups, DES encryption to Base64, MD5 hex digests, directory permission changes, CSV parsing
 * into a DataTable or an HTML table, and small text utilities. Many methods catch every exception
 * and fall back to a default value, an empty string, false or the input, so their failures are
 * silent. ToXmlFile, Decrypt and FileMD5 let errors reach the caller. File reads and writes go
 * through FileHelper, and localization goes through LocalizerHelper.
 */
using BELNEREN.Core.Helpers;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace BELNEREN.Core.Extensions
{
	public static class StringExtensions
    {
        /// <summary>
        /// Encrypt and Decrypt use these same bytes as both the DES key and the IV, so both must
        /// use this field unchanged or earlier ciphertext stops decrypting.
        /// </summary>
        private static readonly byte[] encryptKey = ASCIIEncoding.ASCII.GetBytes("KEY_HERE");
        /// <summary>
        /// A map from Turkish letters to ASCII letters, built on first use by FixUtf8Letters.
        /// </summary>
        private static Dictionary<char, char> Dic { get; set; } = null;

        public static bool IsEmpty(this string s)
        {
            // Returns true for null, empty or whitespace-only text such as "  ".
            return string.IsNullOrEmpty(s) || string.IsNullOrWhiteSpace(s);
        }

        /// <summary>
        /// Deserialization runs on a thread-pool task. Any failure, including a null input that
        /// makes lock throw, yields default(T).
        /// </summary>
        public async static Task<T> FromJsonAsync<T>(this string s)
        {
            try
            {
                T value = default(T);
                await Task.Run(() =>
                {
                    lock (s)
                    {
                        value = JsonConvert.DeserializeObject<T>(s);
                    }
                });
                return value;
            }
            catch (Exception) { }
            return default(T);
        }

        public static T FromJson<T>(this string s)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(s);
            }
            catch (Exception) { }
            return default(T);
        }

        /// <summary>
        /// defaultContent is passed to FileHelper.ReadFileContent, and whatever text comes back is
        /// deserialized; any failure gives default(T).
        /// </summary>
        public async static Task<T> FromJsonFileAsync<T>(this string s, string defaultContent = "")
        {
            try
            {
                string content = FileHelper.ReadFileContent(s, defaultContent);
                return await content.FromJsonAsync<T>();
            }
            catch { }
            return default(T);
        }

        /// <summary>
        /// This is the synchronous counterpart of FromJsonFileAsync, with the same defaultContent
        /// handling and the same default(T) on failure.
        /// </summary>
        public static T FromJsonFile<T>(this string s, string defaultContent = "")
        {
            try
            {
                string content = FileHelper.ReadFileContent(s, defaultContent);
                return content.FromJson<T>();
            }
            catch { }
            return default(T);
        }

        /// <summary>
        /// Returns what FileHelper.WriteFileContent reports. A null object, or one that ToJson
        /// cannot serialize, sends null content to it.
        /// </summary>
        public static bool ToJsonFile(this string s, object content)
        {
            try
            {
                return FileHelper.WriteFileContent(s, content?.ToJson());
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Welcome any XmlSerializable Class/Struct/Types
        /// </summary>
        /// <typeparam name="T">must be XmlSerializable</typeparam>
        /// <param name="s">filepath</param>
        /// <param name="content">your content</param>
        public static void ToXmlFile<T>(this string s, T content)
        {
            // Creating an empty file first is best effort and ignores errors. The writer then
            // opens the file with append set to false, so earlier content is replaced, and
            // serializer exceptions are not caught.
            if (!File.Exists(s))
            {
                try
                {
                    FileHelper.WriteFileContent(s, "");
                }
                catch { }
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StreamWriter sr = new StreamWriter(s, false, Encoding.UTF8))
            {
                serializer.Serialize(sr, content);
                sr.Close();
            }
        }

        public static T FromXmlFile<T>(this string s, T defaultValue)
        {
            // A missing file becomes an empty one, which the deserializer rejects, so a missing or
            // empty file returns defaultValue through the catch.
            if (!File.Exists(s))
            {
                try
                {
                    FileHelper.WriteFileContent(s, "");
                }
                catch { }
            }
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
                {
                    T retVal = (T)deserializer.Deserialize(sr);
                    sr.Close();
                    return retVal;
                }
            }
            catch { }
            return defaultValue;
        }

        /// <summary>
        /// Looks s up through LocalizerHelper.Get and returns s unchanged if the lookup throws.
        /// </summary>
        public static string T(this string s)
        {
            try
            {
                return LocalizerHelper.Get(s);
            }
            catch { }
            return s;
        }

        public static string T(this string s, params object[] args)
        {
            try
            {
                // The text is localized before formatting. If string.Format fails, for example
                // "Saved {1}".T(3) with only one argument, the untranslated s is returned.
                return string.Format(s.T(), args);
            }
            catch { }
            return s;
        }
        #region File Encryption

        public static string Encrypt(this string originalString)
        {
            // Null or empty input gives an empty string, and Decrypt maps empty input back to
            // empty.
            if (string.IsNullOrEmpty(originalString))
            {
                return String.Empty;
            }

            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(encryptKey, encryptKey), CryptoStreamMode.Write);
            StreamWriter writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            // FlushFinalBlock writes the padded last block; without it the output would be cut
            // short and Decrypt would fail.
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer can be longer than the data written, so only the first Length bytes are
            // encoded to Base64.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        public static string Decrypt(this string cryptedString)
        {
            if (string.IsNullOrEmpty(cryptedString))
            {
                return String.Empty;
            }
            DESCryptoServiceProvider cryptoProvider = new DESCryptoServiceProvider();
            // Invalid Base64 throws here, and wrong key or padding throws during ReadToEnd;
            // nothing is caught.
            MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            CryptoStream cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(encryptKey, encryptKey), CryptoStreamMode.Read);
            StreamReader reader = new StreamReader(cryptoStream);
            return reader.ReadToEnd();
        }

        #endregion File Encryption

        #region MD5

        public static string MD5(this string inputString)
        {
            // Empty input returns an empty string rather than the digest of zero bytes.
            if (string.IsNullOrEmpty(inputString))
            {
                return String.Empty;
            }
            var sb = new StringBuilder();
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(inputString);
                byte[] hash = md5.ComputeHash(inputBytes);
                foreach (var part in hash)
                {
                    // X2 gives two uppercase hex digits per byte, so the 16-byte digest becomes 32
                    // characters.
                    sb.Append(part.ToString("X2"));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// There is no existence check: File.OpenRead throws for a missing path, and the exception
        /// reaches the caller.
        /// </summary>
        public static string FileMD5(this string filePath)
        {
            var sb = new StringBuilder();
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                using (FileStream stream = File.OpenRead(filePath))
                {
                    byte[] hash = md5.ComputeHash(stream);
                    foreach (var part in hash)
                    {
                        sb.Append(part.ToString("X2"));
                    }
                }
            }
            return sb.ToString();
        }

        #endregion MD5

        #region Security

        public static void GrantFullAccess(this string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s)) return;
                // Only existing directories are handled; files and missing paths return without
                // any change.
                if (!Directory.Exists(s)) return;
                FileAttributes attr = File.GetAttributes(s);
                //Detect whether its a directory or file
                if ((attr & FileAttributes.Directory) != FileAttributes.Directory) return;
                var dInfo = new DirectoryInfo(s);
                FileSystemAccessRule access = new FileSystemAccessRule("Users", FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                var dSecurity = dInfo.GetAccessControl(System.Security.AccessControl.AccessControlSections.Access);
                bool m_bModified;
                // First, a full-control rule for "Users" is set on the directory itself; if that
                // reports no change, the method stops.
                dSecurity.ModifyAccessRule(AccessControlModification.Set, access, out m_bModified);
                if (!m_bModified) return;
                // A second, inherit-only rule extends full control to child folders and files. The
                // ACL is written back only when both modifications report success, and any
                // exception is swallowed.
                access = new FileSystemAccessRule("Users", FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                m_bModified = false;
                dSecurity.ModifyAccessRule(AccessControlModification.Add, access, out m_bModified);
                if (!m_bModified) return;
                dInfo.SetAccessControl(dSecurity);
            }
            catch { }
        }

        #endregion Security

        #region CSV

        public static DataTable FromCSVFiletoDataTable(this string s)
        {
            DataTable dt = new DataTable();
            if (File.Exists(s))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(s))
                    {
                        // Headers are split on every comma. Data rows use a regex that splits only
                        // on commas followed by an even number of quotes, that is, outside quoted
                        // fields: a,"b,c",d gives three fields with the quotes kept.
                        string[] headers = reader.ReadLine().Split(',');
                        foreach (string header in headers)
                        {
                            dt.Columns.Add(header.Trim());
                        }
                        while (!reader.EndOfStream)
                        {
                            string[] rows = Regex.Split(reader.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            DataRow dr = dt.NewRow();
                            // Fields beyond the header count are dropped, and missing ones stay
                            // unset. An empty file makes ReadLine return null and a duplicate
                            // header makes Add throw; in both cases the catch returns the table as
                            // built so far.
                            for (int i = 0; i < headers.Length && i < rows.Length; i++)
                            {
                                dr[i] = rows[i].Trim();
                            }
                            dt.Rows.Add(dr);
                        }
                    }
                }
                catch { }
            }
            return dt;
        }

        public static string FromCSVFiletoHTMLTable(this string s)
        {
            StringBuilder sb = new StringBuilder("<table cellpadding='1' cellspacing='0' border='1' style='width:100%'>");
            if (File.Exists(s))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(s))
                    {
                        // Parsing matches FromCSVFiletoDataTable, with headers upper-cased and
                        // cell text appended as read. On failure, the rows written so far are
                        // still closed with the table end tag.
                        string[] headers = reader.ReadLine().Split(',');
                        sb.Append("<tr>");
                        foreach (string header in headers)
                        {
                            sb.Append("<th>");
                            sb.Append(header.Trim().ToUpper());
                            sb.Append("</th>");
                        }
                        sb.Append("</tr>");
                        while (!reader.EndOfStream)
                        {
                            string[] rows = Regex.Split(reader.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            sb.Append("<tr>");
                            for (int i = 0; i < headers.Length && i < rows.Length; i++)
                            {
                                sb.Append("<td>");
                                sb.Append(rows[i].Trim());
                                sb.Append("</td>");
                            }
                            sb.Append("</tr>");
                        }
                    }
                }
                catch { }
            }
            return sb.Append("</table>").ToString();
        }

        #endregion CSV

        #region General String

        public static bool IsValidEmail(this string s)
        {
            try
            {
                MailAddress mail = new MailAddress(s);
                // Parsing alone accepts a display name with an address in angle brackets;
                // requiring Address to equal the input rejects that form. Null or malformed input
                // throws and returns false.
                return mail.Address == s;
            }
            catch
            {
                return false;
            }
        }

        public static string ToBase64(this string s)
        {
            try
            {
                // Text is UTF-8 encoded before Base64; null input throws inside the try and yields
                // an empty string.
                var plainTextBytes = System.Text.Encoding.UTF8.GetBytes(s);
                return System.Convert.ToBase64String(plainTextBytes);
            }
            catch { }
            return "";
        }

        public static string FileContentToBase64(this string s)
        {
            if (File.Exists(s))
            {
                // Reads the file as text and re-encodes it as UTF-8. A missing file gives an empty
                // string, and read errors are not caught.
                string content = File.ReadAllText(s);
                return content.ToBase64();
            }
            return "";
        }

        public static string FixUtf8Letters(this string txt)
        {
            if (Dic == null)
            {
                Dic = new Dictionary<char, char>()
                {
                        {'Ç', 'C' },
                        {'Ğ', 'G' },
                        {'Ü', 'U' },
                        {'İ', 'I' },
                        {'Ö', 'O' },
                        {'Ş', 'S' },
                        {'ç', 'c' },
                        {'ğ', 'g' },
                        {'ü', 'u' },
                        {'ı', 'i' },
                        {'ö', 'o' },
                        {'ş', 's' }
                };
            }
            // Whitespace-only text is returned unchanged. Characters without a map entry are
            // copied as they are, so "Şişli" becomes "Sisli".
            if (string.IsNullOrEmpty(txt) || string.IsNullOrWhiteSpace(txt)) return txt;
            StringBuilder sb = new StringBuilder();
            foreach (var c in txt)
            {
                if (Dic.ContainsKey(c))
                {
                    sb.Append(Dic[c]);
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }

        #endregion General String
    }
}
