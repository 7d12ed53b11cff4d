using System;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Reflection;

using norlania.lib.log;

namespace norlania.lib.support
{
    /// <summary>
    /// Network delivery of info messages: e-mail through the relay and upload to a WebDAV folder.
    /// </summary>
    public static class NORLANIANet
    {
        const string SmtpRelay = "relay.pair.com";
        const int SmtpPort = 2525;

        /// <summary>
        /// Sends one mail with the files attached; false when sending fails.
        /// </summary>
        public static bool SendEmail(string _from, string[] _to, string _subject, string _body, string[] _attachments)
        {
            try
            {
                using (MailMessage mail = new MailMessage())
                {
                    mail.From = new MailAddress(_from);
                    foreach (string to in _to)
                        if (to.Trim().Length > 0)
                            mail.To.Add(to.Trim());
                    mail.Subject = _subject;
                    mail.Body = _body;
                    foreach (string file in _attachments)
                        mail.Attachments.Add(new Attachment(file));
                    SmtpClient smtp = new SmtpClient(SmtpRelay, SmtpPort);
                    smtp.Send(mail);
                }
                return true;
            }
            catch (Exception ex)
            {
                m_log.Warn("Cannot send email [" + ex.Message + "]");
                return false;
            }
        }

        /// <summary>
        /// Uploads the file into the WebDAV folder _url (HTTP PUT); throws when the upload fails.
        /// </summary>
        public static void SendDav(string _file, string _url)
        {
            string target = _url.TrimEnd('/') + "/" + Path.GetFileName(_file);
            using (WebClient wc = new WebClient())
            {
                wc.Credentials = CredentialCache.DefaultCredentials;
                wc.UploadFile(target, "PUT", _file);
            }
        }

        static private readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
