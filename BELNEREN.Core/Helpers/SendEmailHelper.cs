/*
 * Sends one email through the SendGrid client, with files optionally attached as base64. The API
 * key comes from application settings, with a built-in constant passed as the default, and the
 * sender comes from VersionHelper.EmailFrom; any exception is turned into a false result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using BELNEREN.Core.Enums;
using BELNEREN.Core.Extensions;
using SendGrid;
using SendGrid.Helpers.Mail;

namespace BELNEREN.Core.Helpers
{
    public static class SendEmailHelper
    {
        private const string Default_Api_Key = "SENDGRID_API_KEY_PLACEHOLDER";
        /// <summary>
        /// Returns false for an empty recipient or any exception; otherwise whether the service
        /// answered with a success status code.
        /// </summary>
        public static async Task<bool> SendAsync(string toEmail, string subject, string htmlContent, string plainTextContent = "", List<string> attachmentFilesPaths = null)
        {
            if (string.IsNullOrEmpty(toEmail))
            {
                return false;
            }

            try
            {
                // The constant is passed as the default value for this stored setting.
                var key = AppSettingsHelper.Get(SettingOption.SendGridApiKey, Default_Api_Key);
                var client = new SendGridClient(key);
                var from = new EmailAddress(VersionHelper.EmailFrom);
                var to = new EmailAddress(toEmail);
                // Both bodies go into a single message; the plain-text body defaults to empty.
                var msg = MailHelper.CreateSingleEmail(from, to, subject, plainTextContent, htmlContent);
                if (attachmentFilesPaths != null && attachmentFilesPaths.Count > 0)
                {
                    attachmentFilesPaths.ForEach(x =>
                    {
                        // Each attachment is named by its file name alone, without the folder part
                        // of the path.
                        msg.AddAttachment(Path.GetFileName(x), x.FileContentToBase64());
                    });
                }
                var response = await client.SendEmailAsync(msg);
                // Only the status code decides the result; the response body is not inspected.
                return response.IsSuccessStatusCode;
            }
            catch
            {
            }

            return false;
        }
    }
}
