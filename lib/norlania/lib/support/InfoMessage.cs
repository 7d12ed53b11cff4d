/*
 * Holds InfoMessage, a set of named text entries and files kept sorted by key, and a deliverer
 * that sends such a message by email. Deliverer2Email reads the archive file name from the
 * message's Texts, finds the part files next to it and passes each one to NORLANIANet.SendEmail;
 * any exception is logged and turned into false. InfoMessage builds its InfoMessageFactory lazily,
 * per instance. The factory is seeded with a template message that holds machine and program
 * details and has a Desktop delivery channel.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using norlania.lib.log;

namespace norlania.lib.support
{
    
    public class Deliverer2Email : IInfoMessageDeliverer
    {
        public Deliverer2Email(string _email, string _emailFrom)
        {
            m_Email = _email;
            m_EmailFrom = _emailFrom;
        }

        public bool Deliver(InfoMessage _msg)
        {
            string emailBody = "Details\n----------------\n\n";
            // The body lists each text entry as key = value, one per line, in the dictionary's
            // sorted key order. The same body goes with every part's email.
            emailBody += _msg.Texts.Aggregate("", (current, pair) => current + pair.Key + " = " + pair.Value + Environment.NewLine);
            
            try
            {
                // get the part files
                string partfilename = _msg.Texts[InfoMessage.KEYARCHIVEFILENAME];
                // A missing archive key throws KeyNotFoundException, which the catch below turns
                // into a warning and a false result.
                string fileprefix = Path.GetFileNameWithoutExtension(partfilename);
                // Matches files in the archive's directory named as the archive without its
                // extension, followed by .z and anything. For err.zip, that picks up err.zip and
                // parts such as err.z01. If nothing matches, no email is sent and the method still
                // returns true.
                string[] parts = System.IO.Directory.GetFiles(Path.GetDirectoryName(partfilename), fileprefix + ".z*");

                // for every part, send an email with a proper subject
                for (int i = 0; i < parts.Length; i++)
                {
                    string emailFrom = m_EmailFrom;
                    // Recipients in the constructor string are separated by ';'.
                    string[] emailTo = m_Email.Split(';');
                    // The part counter is zero-based against the total, so three parts are
                    // labelled 0/3, 1/3 and 2/3.
                    string subject = "Error from " + Environment.MachineName + " [" + Path.GetFileName(partfilename) + "] " + i + "/" + parts.Length;

                    // Stops at the first failed send; parts already mailed stay sent.
                    if (NORLANIANet.SendEmail(emailFrom, emailTo, subject, emailBody, new string[] { parts[i] }) == false)
                        return false;
                }

                // if everything is OK, then we are fine
                return true;
            }
            catch (Exception ex)
            {
                m_log.Warn("Cannot send email to " + m_Email + "[" + ex.Message + "]");
                return false;
            }
        }

        public string Name()
        {
            // Label for this channel, naming the recipient string and a fixed relay host.
            return "Email to " + m_Email + " via relay.pair.com:2525";
        }

        private string m_Email;
        private string m_EmailFrom;

        static private readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    public class InfoMessage
    {
        // archive related
        public static readonly string KEYARCHIVEPREFIX = "archivePrefix";
        public static readonly string KEYARCHIVEPATH = "archivePath";
        public static readonly string KEYARCHIVESTATUS = "archiveStatus";
        public static readonly string KEYARCHIVEFILENAME = "archiveFileName";

        // preset text
        public static readonly string KEYCOMPUTER = "computer";
        public static readonly string KEYPROGRAMDIRECTORY = "programDirectory";
        public static readonly string KEYPROGRAMDETAILS = "programDetails";
        public static readonly string KEYCURRENTDIRECTORY = "currentDirectory";
        public static readonly string KEYUTCDATETIME = "utcDateTime";
        public static readonly string KEYUSER = "user";

        // description
        public static readonly string DESCRIPTION = "description";

        // note those that users want to write
        public static readonly string NOTE = "note";

        // those title is FATAL/WARNING/EXCEPTION
        public static string FATAL = "fatal";
        /// <summary>
        /// Unlike the key constants above, these titles are not readonly, so any code can reassign
        /// them.
        /// </summary>
        public static string WARN = "warning";
        public static string EXCEPTION = "exception";
        
        
        // define the Log
        static protected readonly IBSILog m_log = NORLANIALog.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        // member variables
        private SortedDictionary<string, string> m_Texts;
        private SortedDictionary<string, string> m_Files;

        // CONSTRUts
        public InfoMessage()
        {
            m_Files = new SortedDictionary<string, string>();
            m_Texts = new SortedDictionary<string, string>();
        }

        public InfoMessage(InfoMessage _template)
        {
            // Copies both dictionaries into new ones, so adding or removing entries in the copy
            // leaves the template untouched. The factory is not copied, so the copy builds its own
            // on first access.
            m_Files = new SortedDictionary<string, string>(_template.Files);
            m_Texts = new SortedDictionary<string, string>(_template.Texts);

            Prefix = _template.Prefix;
        }

        // ATTRIBUTES
        public SortedDictionary<string, string> Texts
        {
            get { return m_Texts; }
        }

        public virtual bool Archive()
        {
            // The base version archives nothing and reports failure; subclasses override Archive
            // and DeleteArchive.
            return false;
        }

        public virtual void DeleteArchive()
        {
        }

        public SortedDictionary<string, string> Files
        {
            get { return m_Files; }
        }

        public string Prefix { get; set; }

        InfoMessageFactory factory;
        public InfoMessageFactory Factory
        {
	        get 
            { 
                // Built on first get and cached in this instance, so each InfoMessage has its own
                // factory unless one is assigned. Assigning null makes the next get rebuild the
                // default, which includes a Desktop channel delivering to the user's Desktop
                // folder.
                if (factory == null)
                {
                    InfoMessage msg = new InfoMessage();
                    // The template prefix is the machine name plus an underscore.
                    msg.Prefix = Environment.MachineName + "_";

                    // setup the default message
                    msg.Texts[KEYCOMPUTER] = Environment.MachineName;
                    // The program directory and details come from the entry assembly, the
                    // executable that started the process.
                    msg.Texts[KEYPROGRAMDIRECTORY] = Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location);
                    msg.Texts[KEYPROGRAMDETAILS] = System.Reflection.Assembly.GetEntryAssembly().GetName().FullName;
                    msg.Texts[KEYCURRENTDIRECTORY] = Directory.GetCurrentDirectory();

                    // create factory
                    factory = new InfoMessageFactory(msg);

                    // add default deliverer
                    factory.Channels["Desktop"] = new Deliverer2Directory(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
                }

                return factory;
            }
	        set { factory = value; }
        }

    }
}
