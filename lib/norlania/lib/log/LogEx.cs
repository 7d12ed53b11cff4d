/*
 * LogEx forwards each overridden write and flush call first to one writer and then to the other,
 * and takes its Encoding from the first. PrefixedWriter puts a local time stamp in front of each
 * line it passes on and flushes after every call.
 */
using System;
using System.IO;


namespace norlania.lib.log
{
    //мой новый уникальный класс позволяющий синхронно записывать текст 
    //одновременно в 2 текст райтера
    public class LogEx : TextWriter
    {
        /// <summary>
        /// Both writers must be non-null, since every member calls through them without a check.
        /// </summary>
        TextWriter m_w1 = TextWriter.Null;
        TextWriter m_w2 = TextWriter.Null;
        public LogEx(TextWriter t1, TextWriter t2)
        {
            m_w1 = t1;
            m_w2 = t2;
        }
        public override System.Text.Encoding Encoding
        {
            get { return m_w1.Encoding; }
        }

        public override void Flush()
        {
            m_w1.Flush();
            m_w2.Flush();
        }
        public override void Write(char c)
        {
            m_w1.Write(c);
            m_w2.Write(c);
        }
        public override void Write(string str)
        {
            m_w1.Write(str);
            m_w2.Write(str);
        }
        public override void WriteLine(string str)
        {
            m_w1.WriteLine(str);
            m_w2.WriteLine(str);
        }
        public override void Write(string format, object arg0)
        {
            m_w1.Write(format, arg0);
            m_w2.Write(format, arg0);
        }
        public override void Write(string format, object arg0, object arg1)
        {
            m_w1.Write(format, arg0, arg1);
            m_w2.Write(format, arg0, arg1);
        }
        public override void Write(string format, params object[] args)
        {
            m_w1.Write(format, args);
            m_w2.Write(format, args);
        }
    }

    public class PrefixedWriter : TextWriter
    {
        private TextWriter outStream;

        public PrefixedWriter(TextWriter _out)
        {
            this.outStream = _out;
        }

        public override System.Text.Encoding Encoding
        {
            get { return this.outStream.Encoding; }
        }

        public override void WriteLine(string message)
        {
            // E.g. WriteLine("ready") at 14:05:09.123 writes "---14:05.09.123---$ ready".
            this.outStream.WriteLine(string.Format("---{0:HH:mm.ss.fff}---$ {1}",
                           DateTime.Now, message));
            this.outStream.Flush();
        }

        public override void Write(string message)
        {
            // The message must be non-empty, since its last character is read. Text ending in a
            // newline is written as is after the stamp, and other text goes to WriteLine, so each
            // call yields one stamped line.
            if (message[message.Length - 1] == '\n')
                this.outStream.Write(string.Format("---{0:HH:mm.ss.fff}---$ {1}",
                               DateTime.Now, message));
            else
                this.WriteLine(message);
            this.outStream.Flush();
        }
    }
}
