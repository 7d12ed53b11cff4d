using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using norlania.lib.log;

namespace norlania.lib.support
{
    /// <summary>
    /// Makes info messages from a template and sends them through its delivery channels.
    /// </summary>
    public class InfoMessageFactory
    {
        private InfoMessage m_Template;
        private Dictionary<string, IInfoMessageDeliverer> m_Channels = new Dictionary<string, IInfoMessageDeliverer>();

        public InfoMessageFactory(InfoMessage _template)
        {
            m_Template = _template;
        }

        private static InfoMessageFactory m_Default;
        /// <summary>
        /// The factory of a plain InfoMessage: the program's details and the desktop channel.
        /// </summary>
        public static InfoMessageFactory Default
        {
            get
            {
                if (m_Default == null)
                    m_Default = new InfoMessage().Factory;
                return m_Default;
            }
            set { m_Default = value; }
        }

        public Dictionary<string, IInfoMessageDeliverer> Channels
        {
            get { return m_Channels; }
        }

        /// <summary>
        /// A new message with the template's texts and files, the time and the user; it is sent
        /// through this factory.
        /// </summary>
        public InfoMessage GetMessage()
        {
            InfoMessage msg = new InfoMessage(m_Template);
            msg.Texts[InfoMessage.KEYUTCDATETIME] = DateTime.UtcNow.ToString("u");
            msg.Texts[InfoMessage.KEYUSER] = Environment.UserName;
            msg.Factory = this;
            return msg;
        }

        /// <summary>
        /// Archives the message, hands it to every channel and deletes the archive. Returns false
        /// when the archive cannot be made or a channel fails.
        /// </summary>
        public bool SendMessage(InfoMessage _msg)
        {
            if (!_msg.Archive())
            {
                m_log.Warn("Cannot archive the message");
                return false;
            }
            bool ok = true;
            foreach (IInfoMessageDeliverer channel in m_Channels.Values)
            {
                m_log.Info("Delivering: " + channel.Name());
                if (!channel.Deliver(_msg))
                    ok = false;
            }
            _msg.DeleteArchive();
            return ok;
        }

        static private readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// Copies all parts of a message archive into a directory.
    /// </summary>
    public class Deliverer2Directory : IInfoMessageDeliverer
    {
        string m_Path;

        public Deliverer2Directory(string _path)
        {
            m_Path = _path;
        }

        public bool Deliver(InfoMessage _msg)
        {
            try
            {
                string archive_file = _msg.Texts[InfoMessage.KEYARCHIVEFILENAME];
                foreach (string i in Directory.GetFiles(
                    Path.GetDirectoryName(archive_file),
                    Path.GetFileNameWithoutExtension(archive_file) + ".z*"))
                {
                    File.Copy(i, Path.Combine(m_Path, Path.GetFileName(i)), true);
                }
            }
            catch (Exception e)
            {
                m_log.Warn("Cannot copy archive to " + m_Path + " [" + e.Message + "]");
                return false;
            }
            return true;
        }

        public string Name()
        {
            return "Copy to " + m_Path;
        }

        static readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
