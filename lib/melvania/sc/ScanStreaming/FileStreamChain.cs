/*
 * Chain whose head filter reads a formatted record file. Building the chain opens the file (unless
 * a stream was passed in), creates the reader, gives it the chain's cancel object and takes the
 * stream format from the descriptor read from the file. The format cannot be set from outside, and
 * ContinuousMode can be set before or after building.
 */
using System;
using melvania.lib.StreamFormats;
using melvania.lib.Streaming;
using System.IO;

namespace melvania.sc.ScanStreaming
{
    public class FileStreamChain : ScanChainBase
    {
        public string m_FileName;
        protected FileStream m_FileStream;
        protected long m_StartPosition;
        protected FormattedFileReadFilter m_FileReader;

        protected bool m_ContinuousMode = false;
        public bool ContinuousMode { get { return m_ContinuousMode; } set { m_ContinuousMode = value; if (m_FileReader != null) m_FileReader.ContinuousMode = value; } }

        public override bool IsFileChain
        {
            get
            {
                return true;
            }
        }

        public override StreamFormatDescriptor StreamFormat
        {
            set { throw new ApplicationException("Can not set stream format in FileChain"); }
        }

        public FileStreamChain(string _FileName)
        { m_FileName = _FileName; }

        public FileStreamChain(FileStream _fileStream) { m_FileStream = _fileStream; }

        public override void BuildChainComponents()
        {
            // A stream passed to the constructor is used as it is; otherwise the file is opened
            // read-only, with read sharing allowed.
            if (m_FileStream == null)
                m_FileStream = new FileStream(m_FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            m_FileReader = new FormattedFileReadFilter(this, m_FileStream, 0);
            m_HeadFilter = m_FileReader;
            m_FileReader.StopEvent = m_Cancel;
            // The descriptor is read before any data flows, and it becomes both the chain format
            // and the head filter's output format.
            m_Format = m_FileReader.ReadDescriptor();
            m_HeadFilter.OutputFormat = m_Format;
            // Applies a ContinuousMode that was set before the reader existed.
            m_FileReader.ContinuousMode = m_ContinuousMode;
        }
    }
}
