/*
 * Sends one email through SendGrid, optionally with file attachments, and reports the outcome as a
 * bool instead of throwing. The API key comes from app settings, with a constant fallback, and the
 * sender from VersionHelper.EmailFrom.
 */
using BELNEREN.Core.Windows.Enums;
using BELNEREN.Core.Windows.Extensions;
using SendGrid;
using SendGrid.Helpers.Mail;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace BELNEREN.Core.Windows.Helpers
{
    public static class SendEmailHelper
    {
        private const string Default_Api_Key = "YOUR_SENDGRID_API_KEY";

        public static async Task<bool> SendAsync(string toEmail, string subject, string htmlContent, string plainTextContent = "", List<string> attachmentFilesPaths = null)
        {
            // A null or empty recipient returns false before any client is built.
            if (string.IsNullOrEmpty(toEmail))
            {
                return false;
            }

            try
            {
                var client = new SendGridClient(AppSettingsHelper.Get(SettingOption.SendGridApiKey, Default_Api_Key));
                var from = new EmailAddress(VersionHelper.EmailFrom);
                var to = new EmailAddress(toEmail);
                var msg = MailHelper.CreateSingleEmail(from, to, subject, plainTextContent, htmlContent);
                if (attachmentFilesPaths != null && attachmentFilesPaths.Count > 0)
                {
                    // Each path is attached under its file name only, with its content
                    // Base64-encoded.
                    attachmentFilesPaths.ForEach(x => msg.AddAttachment(Path.GetFileName(x), x.FileContentToBase64()));
                }
                // The response is not inspected, so true means only that no exception was thrown.
                await client.SendEmailAsync(msg);
                return true;
            }
            catch
            {

            }
            return false;
        }
    }

}
