/*
 * Copies every file that shares the message archive's base name and has an extension beginning
 * with "z" to the configured WebDAV path, returning false and logging a warning if any step
 * throws.
 */
using System;
using System.IO;
using System.Reflection;

using norlania.lib.log;


namespace norlania.lib.support
{
	/// <summary>
	/// Uploads all parts of a message archive to a WebDAV location.
	/// </summary>
	public class Deliverer2Dav : IInfoMessageDeliverer
	{

		string m_Path;

		public Deliverer2Dav( string _path )
		{
			m_Path = _path;
		}

		public bool Deliver( InfoMessage _msg )
		{
			string archive_file = null;
			try
			{
				archive_file = _msg.Texts[
					InfoMessage.KEYARCHIVEFILENAME ];
				
				// For "out\msg.zip" this matches msg.zip, msg.z01 and so on, in that same
				// directory.
				foreach( string i in Directory.GetFiles(
					Path.GetDirectoryName( archive_file ),
					Path.GetFileNameWithoutExtension( archive_file ) + ".z*" )
					)
				{
					NORLANIANet.SendDav(i, m_Path);
				}
			}
			catch( Exception e )
			{
				// The first failure stops the loop, so later parts are not sent.
				m_log.Warn( "Cannot copy archive" +
					archive_file + " to dav " +
					m_Path + " [" + e.Message + "]" );
				return false;
			}
		
			return true;
		}

		public string Name()
		{
			return "Copy to " + m_Path;
		}

		static readonly IBSILog m_log = NORLANIALog.GetLogger(
			MethodBase.GetCurrentMethod().DeclaringType );
	}
}
