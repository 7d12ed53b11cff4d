/*
 * Creates timestamped log files and prunes older ones that share the same postfix. A log's name
 * comes from TimeStampedName. Clean then sorts matching files by last access time, newest first,
 * and deletes all past the first nf. Writes go through a synchronized writer and are flushed after
 * each call.
 */
using System;
using System.IO;
using System.Reflection;

namespace melvania.lib.HWEnv
{
	/// <summary>
	/// Log support
	/// </summary>
	public class SimpleLog
	{
		public bool Prefixed=false;
		private TextWriter m_wr=null;
		public TextWriter Log{get{return m_wr;}}
		public string FileName=string.Empty;

		public static int timeComparer(string x, string y)
		{
			DateTime tx=File.GetLastAccessTime(x);
			DateTime ty=File.GetLastAccessTime(y);
			if(tx>ty)
				return -1;
			if(tx<ty)
				return 1;
			return 0;
		}
		/// <summary>
		/// Names follow yyMMdd_HHmm_ss_&lt;postfix&gt;.log. With is_rel true, the directory is the
		/// entry assembly's, extended by relative_dir and created if missing. With is_rel false,
		/// relative_dir is used as it is.
		/// </summary>
		public static string TimeStampedName(string postfix,string relative_dir=null,bool is_rel=true)
		{
			string dir=is_rel?Path.GetDirectoryName(
				Assembly.GetEntryAssembly().Location):relative_dir;
			if(relative_dir!=null&&is_rel)
			{
				dir=Path.Combine(dir, relative_dir);
				Console.WriteLine("targetDir={0}",dir);
				if(!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
			}
			DateTime tt=DateTime.Now;
			return Path.Combine(dir,
				tt.ToString("yyMMdd_HHmm_ss_")+postfix+".log");
		}
		public static void Clean(string targetDir,string postfix, int nf)
		{
			string[] ff=Directory.GetFiles(targetDir, 
				"*"+postfix+".log", SearchOption.TopDirectoryOnly);
			// Example: nf=3 with five matching files deletes the two least recently accessed ones.
			if(ff!=null&&ff.Length>nf)
			{
				Array.Sort(ff, new Comparison<string>(timeComparer));
				for(int i=nf;i<ff.Length;i++)
				{
					File.Delete(ff[i]);
				}
			}
		}
		public static void CleanByExt(string targetDir,string _ext, int nf)
		{
			string[] ff=Directory.GetFiles(targetDir, 
				"*."+_ext, SearchOption.TopDirectoryOnly);
			if(ff!=null&&ff.Length>nf)
			{
				Array.Sort(ff, new Comparison<string>(timeComparer));
				for(int i=nf;i<ff.Length;i++)
				{
					File.Delete(ff[i]);
				}
			}
		}
		public static void Clean(string postfix, int nf, string relative_dir=null)
		{
			string dir=Path.GetDirectoryName(
				Assembly.GetEntryAssembly().Location);
			if(relative_dir!=null)
			{
				dir=Path.Combine(dir, relative_dir);
				Console.WriteLine("targetDir={0}",dir);
				if(!Directory.Exists(dir))
					Directory.CreateDirectory(dir);
			}
			Clean(dir,postfix, nf);
		}
		public SimpleLog(int nf, string postfix, string rel_dir=null)
		{
			FileName=TimeStampedName(postfix,rel_dir);
			if(File.Exists(FileName))File.Delete(FileName);
			// Keeps nf-1 older files, so that together with the new one there are nf in all.
			Clean(postfix,nf-1,rel_dir);
			m_wr = TextWriter.Synchronized(new StreamWriter(FileName));
		}
		public SimpleLog(string dir, string postfix, int nf)
		{
			for (int times=0;times<10;times++)
			{
				FileName=TimeStampedName(postfix,dir,false);
				if(!File.Exists(FileName))
				{
					try
					{
						// A failed open waits a second and retries, up to ten attempts, so the
						// next name carries a later seconds stamp.
						m_wr = TextWriter.Synchronized(new StreamWriter(FileName));
					}
					catch{System.Threading.Thread.Sleep(1000);continue;}
					break;
				}
			}
			if(m_wr==null)
				throw new Exception("Failed to create log file");
			Clean(dir, postfix, nf);
			if(HWEnv.Log==null) HWEnv.Log=m_wr;
		}

		public void WriteLine(string txt)
		{
			if(Prefixed)
				WriteLinePrefixed(txt);
			else
				m_wr.WriteLine(txt);
			m_wr.Flush();
		}
		public void Write(string txt)
		{
			if(Prefixed)
				WritePrefixed(txt);
			else 
				m_wr.Write(txt);
			m_wr.Flush();
		}
		public bool IsNull(){return (m_wr==TextWriter.Null);}

		private void WriteLinePrefixed(string message)
		{ 
			// Example prefix: ---14:05.09.123---$ text.
			m_wr.WriteLine(string.Format( "---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message ));
			m_wr.Flush();
		}

		private void WritePrefixed(string message)
		{
			// An empty message throws IndexOutOfRangeException here. Text without a trailing
			// newline goes to WriteLine, which prefixes it and ends the line.
			if(message[message.Length-1]=='\n')
			{
				m_wr.Write(
					string.Format( "---{0:HH:mm.ss.fff}---$ {1}", DateTime.Now, message)
					);
			}
			else
			{
				WriteLine(message);
			}
			m_wr.Flush();
		}
	}
}
