/*
 * Extension methods on string that treat the string as a resource key, JSON text, a file path,
 * text to encrypt or hash, a directory path or an e-mail address. Many of them swallow exceptions
 * and return a fallback instead: the key itself, default(T), false, an empty string or an empty
 * table. The JSON file readers pass FileHelper.ReadFileContent output into FromJson or
 * FromJsonAsync, and ToJsonFile passes the object's ToJson output to FileHelper.WriteFileContent.
 * Encrypt and Decrypt are inverses that share one static key, and the two CSV readers parse files
 * the same way: a header line first, then data rows.
 */
using BELNEREN.Core.Helpers;
using BELNEREN.Core.Windows.Helpers;
using Newtonsoft.Json;
using System;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Security.AccessControl;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace BELNEREN.Core.Windows.Extensions
{
    public static class StringExtensions
    {

        #region Resource
        /// <summary>
        /// Looks the key up through LocalizerHelper.Get. If the lookup throws, the key itself comes
        /// back, so a missing resource shows the raw key instead of failing.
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
        /// <summary>
        /// Localizes the format string first, then fills its placeholders. If formatting fails, for
        /// example "Step {0} of {1}" with one argument, the raw key is returned rather than the
        /// localized text.
        /// </summary>
        public static string T(this string s, params object[] args)
        {
            try
            {
                return string.Format(T(s), (object[])args);
            }
            catch { }
            return s;
        }
        #endregion

        #region Json
        /// <summary>
        /// Конвертация строки в object используя JSON (Async)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <returns></returns>
        public static async Task<T> FromJsonAsync<T>(this string s)
        {
            // Parsing runs on a thread-pool thread through Task.Run. Any exception, including a
            // null input, surfaces through the await and ends in default(T).
            try
            {
                var result = default(T);
                await Task.Run(() =>
                {
                    // Holds this string instance's monitor while parsing. The finally block
                    // releases it even when DeserializeObject throws.
                    System.Threading.Monitor.Enter(s);
                    try
                    {
                        result = JsonConvert.DeserializeObject<T>(s);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(s);
                    }
                });

                return result;

            }
            catch (Exception) { }
            return default;
        }
        /// <summary>
        /// Конвертация строки в object используя JSON
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <returns></returns>
        public static T FromJson<T>(this string s)
        {
            try
            {
                // Invalid JSON, a type mismatch or null input all give default(T), meaning null
                // for reference types and zero for numbers, so a caller cannot tell failure apart
                // from a JSON literal null.
                return JsonConvert.DeserializeObject<T>(s);
            }
            catch (Exception) { }
            return default;
        }
        /// <summary>
        /// Чтение файла с использованием JSON (Async)
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <param name="defaultContent"></param>
        /// <returns></returns>
        public static async Task<T> FromJsonFileAsync<T>(this string s, string defaultContent = "")
        {
            try
            {
                // s is a path: the text FileHelper.ReadFileContent returns for it, with
                // defaultContent as its fallback argument, is parsed asynchronously, and any
                // failure gives default(T).
                return await FileHelper.ReadFileContent(s, defaultContent).FromJsonAsync<T>();
            }
            catch { }
            return default;
        }

        /// <summary>
        /// Чтение файла с использованием JSON
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <param name="defaultContent"></param>
        /// <returns></returns>
        public static T FromJsonFile<T>(this string s, string defaultContent = "")
        {
            try
            {
                // Synchronous counterpart of FromJsonFileAsync with the same fallback to
                // default(T).
                return FileHelper.ReadFileContent(s, defaultContent).FromJson<T>();
            }
            catch { }
            return default;
        }
        /// <summary>
        /// Запись файла с использованием JSON
        /// </summary>
        /// <param name="s"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public static bool ToJsonFile(this string s, object content)
        {
            try
            {
                // A null content passes null to WriteFileContent instead of serializing. The
                // result is WriteFileContent's own success flag, or false if it throws.
                return FileHelper.WriteFileContent(s, content?.ToJson());
            }
            catch { }
            return false;
        }
        #endregion

        #region Xml
        /// <summary>
        /// Запись файла с использованием XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <param name="content"></param>
        public static void ToXmlFile<T>(this string s, T content)
        {
            // A missing file is first created through FileHelper, and failures there are ignored,
            // because the StreamWriter below creates or truncates the file in any case.
            if (!File.Exists(s))
            {
                try
                {
                    FileHelper.WriteFileContent(s, "");
                }
                catch { }
            }

            // Unlike most members here, serializer and writer exceptions propagate to the caller.
            // The file is overwritten as UTF-8.
            var xmlSerializer = new XmlSerializer(typeof(T));
            using (var writer = new StreamWriter(s, false, Encoding.UTF8))
            {
                xmlSerializer.Serialize(writer, content);
                writer.Close();
            }
        }
        /// <summary>
        /// Чтение файла с использованием XML
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="s"></param>
        /// <param name="defaultValue">Демо контент при отсутствии файла</param>
        /// <returns></returns>
        public static T FromXmlFile<T>(this string s, T defaultValue)
        {
            // A missing file is created empty, so deserializing it throws and falls through to
            // defaultValue. defaultValue is returned but is not written to the file.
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
                // Any read or format error, such as an empty file or XML of another type, is
                // caught and yields defaultValue.
                var xmlSerializer = new XmlSerializer(typeof(T));
                using (var reader = new StreamReader(s, Encoding.UTF8))
                {
                    var result = (T)xmlSerializer.Deserialize(reader);
                    reader.Close();

                    return result;
                }
            }
            catch { }
            return defaultValue;
        }
        #endregion

        #region Encrypt Md5
        /// <summary>
        /// Key bytes shared by Encrypt and Decrypt, so both sides must use the same bytes. The DES
        /// provider needs this ASCII string to encode to exactly 8 bytes, or CreateEncryptor and
        /// CreateDecryptor throw.
        /// </summary>
        private readonly static byte[] encryptKey = Encoding.ASCII.GetBytes("CHANGEME");
        public static string Encrypt(this string originalString)
        {
            if (string.IsNullOrEmpty(originalString))
            {
                return string.Empty;
            }
            // Writes the text through a DES encryptor into memory. FlushFinalBlock appends the
            // padding block, so "abc" (3 bytes) becomes one 8-byte block and 12 Base64 characters.
            var cryptoProvider = new DESCryptoServiceProvider();
            var memoryStream = new MemoryStream();
            var cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateEncryptor(encryptKey, encryptKey), CryptoStreamMode.Write);
            var writer = new StreamWriter(cryptoStream);
            writer.Write(originalString);
            writer.Flush();
            cryptoStream.FlushFinalBlock();
            writer.Flush();
            // GetBuffer can return spare capacity past the data, so only the first Length bytes
            // are encoded.
            return Convert.ToBase64String(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
        }

        public static string Decrypt(this string cryptedString)
        {
            if (string.IsNullOrEmpty(cryptedString))
            {
                return string.Empty;
            }
            // Reverses Encrypt: Base64-decode, DES-decrypt with the same key, then read the text.
            // Malformed Base64 or bad padding throws to the caller rather than returning a
            // fallback.
            var cryptoProvider = new DESCryptoServiceProvider();
            var memoryStream = new MemoryStream(Convert.FromBase64String(cryptedString));
            var cryptoStream = new CryptoStream(memoryStream, cryptoProvider.CreateDecryptor(encryptKey, encryptKey), CryptoStreamMode.Read);
            var reader = new StreamReader(cryptoStream);
            return reader.ReadToEnd();
        }

        public static string MD5(this string inputString)
        {
            // Null or empty input gives an empty string rather than a digest.
            if (string.IsNullOrEmpty(inputString))
            {
                return string.Empty;
            }

            // Hashes the UTF-8 bytes and writes each of the 16 digest bytes as two uppercase hex
            // digits via "X2", giving 32 characters.
            var sb = new StringBuilder();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var data = md5.ComputeHash(Encoding.UTF8.GetBytes(inputString));
                foreach (var d in data)
                {
                    sb.Append(d.ToString("X2"));
                }
            }
            return sb.ToString();
        }
        /// <summary>
        /// MD5 контента файла
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public static string FileMD5(this string filePath)
        {
            // Streams the file into the hash, so it is never loaded whole. The output uses the
            // same 32-character uppercase hex format as MD5, and a missing or locked file throws.
            var sb = new StringBuilder();
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                using (var stream = File.OpenRead(filePath))
                {
                    var data = md5.ComputeHash(stream);
                    foreach (var d in data)
                    {
                        sb.Append(d.ToString("X2"));
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Дать права пользователю на папку
        /// </summary>
        /// <param name="s"></param>
        public static void GrantFullAccess(this string s)
        {
            // Returns silently for an empty path, a missing directory or a non-directory. All
            // other errors, such as lacking the right to change the ACL, are swallowed.
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return;
                }
                if (!Directory.Exists(s))
                {
                    return;
                }
                if ((File.GetAttributes(s) & FileAttributes.Directory) != FileAttributes.Directory)
                {
                    return;
                }
                var dirInfo = new DirectoryInfo(s);
                // First rule: full control for the Users group on the directory itself only. Set
                // replaces the group's existing Allow rules rather than adding to them.
                var rule = new FileSystemAccessRule("Users", FileSystemRights.FullControl, InheritanceFlags.None, PropagationFlags.NoPropagateInherit, AccessControlType.Allow);
                var dirSecurity = dirInfo.GetAccessControl(AccessControlSections.Access);
                dirSecurity.ModifyAccessRule(AccessControlModification.Set, rule, out bool ok);
                if (!ok)
                {
                    return;
                }

                // Second rule: added alongside the first, InheritOnly with container and object
                // inheritance, so it covers subfolders and files but not the directory itself.
                // Together the two rules cover the whole tree.
                rule = new FileSystemAccessRule("Users", FileSystemRights.FullControl, InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.InheritOnly, AccessControlType.Allow);
                dirSecurity.ModifyAccessRule(AccessControlModification.Add, rule, out ok);
                if (!ok)
                {
                    return;
                }

                // Nothing changes on disk until this call writes the modified descriptor back. An
                // early return above leaves the ACL untouched.
                dirInfo.SetAccessControl(dirSecurity);
            }
            catch { }
        }

        #endregion

        #region CSV
        public static DataTable FromCSVFiletoDataTable(this string s)
        {
            var retVal = new DataTable();

            if (File.Exists(s))
            {
                // An empty file makes ReadLine return null and Split throw. The catch then returns
                // the table with whatever was added so far.
                try
                {
                    using (var reader = new StreamReader(s))
                    {
                        // заголовки таблицы - первая строка
                        var headers = reader.ReadLine().Split(',');
                        foreach (var item in headers)
                        {
                            // A repeated header name makes Add throw, which ends parsing with only
                            // the columns added before it.
                            retVal.Columns.Add(item.Trim());
                        }

                        // пополняем строчками по очереди
                        while (!reader.EndOfStream)
                        {
                            // The header line is split on every comma, but data lines split only
                            // on commas outside double quotes. For example, 1,"x,y",2 gives three
                            // fields, and the middle one keeps its quotes.
                            var rows = Regex.Split(reader.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            var row = retVal.NewRow();
                            // Fields beyond the header count are dropped, and columns without a
                            // field stay DBNull.
                            for (var i = 0; i < headers.Length && i < rows.Length; i++)
                            {
                                row[i] = rows[i].Trim();
                            }
                            retVal.Rows.Add(row);
                        }
                    }
                }
                catch { }
            }
            return retVal;
        }

        public static string FromCSVFiletoHTMLTable(this string s)
        {
            // Uses the same header-then-rows parsing as FromCSVFiletoDataTable, but builds HTML
            // text: headers are trimmed and upper-cased into th cells, and row fields become td
            // cells.
            var tableBuilder = new StringBuilder("<table cellpadding='1' cellspacing='0' border='1' style='width:100%'>");
            if (File.Exists(s))
            {
                try
                {
                    using (var reader = new StreamReader(s))
                    {
                        var headers = reader.ReadLine().Split(',');
                        tableBuilder.Append("<tr>");
                        foreach (var item in headers)
                        {
                            tableBuilder.Append("<th>");
                            tableBuilder.Append(item.Trim().ToUpper());
                            tableBuilder.Append("</th>");
                        }
                        tableBuilder.Append("</tr>");

                        // пополняем строчками по очереди
                        while (!reader.EndOfStream)
                        {
                            var rows = Regex.Split(reader.ReadLine(), ",(?=(?:[^\"]*\"[^\"]*\")*[^\"]*$)");
                            tableBuilder.Append("<tr>");
                            for (var i = 0; i < headers.Length && i < rows.Length; i++)
                            {
                                tableBuilder.Append("<td>");
                                tableBuilder.Append(rows[i].Trim());
                                tableBuilder.Append("</td>");
                            }
                            tableBuilder.Append("</tr>");
                        }
                    }
                }
                catch { }
            }
            // The closing tag is appended even when the file is missing or reading fails, so a
            // missing file yields an empty table element.
            return tableBuilder.Append("</table>").ToString();
        }
        #endregion

        #region EMail, Base64
        public static bool IsValidEmail(this string s)
        {
            try
            {
                var addr = new MailAddress(s);
                return addr.Address == s;
            }
            catch { return false; }
        }

        public static string ToBase64(this string s)
        {
            try
            {
                // Encodes the UTF-8 bytes, so "hi" becomes "aGk=". Null input throws inside and
                // yields an empty string.
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(s));
            }
            catch { return ""; }
        }

        public static string FileContentToBase64(this string s)
        {
            // Reads the file as text, then re-encodes it as UTF-8 before Base64, so the result
            // reflects the decoded text, not necessarily the file's original bytes. A missing file
            // gives an empty string, and read errors propagate.
            if (File.Exists(s))
            {
                return File.ReadAllText(s).ToBase64();
            }
            return "";
        }
        #endregion
    }
}
