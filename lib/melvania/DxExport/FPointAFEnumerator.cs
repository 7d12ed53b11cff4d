using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

using melvania;

namespace melvania.DxExport
{
  public class FPointAFEnumerator : IEnumerator
  { protected string m_file;
    protected FileStream m_fs;
    protected MemoryStream m_ms;
    private static unsafe int m_lenb = sizeof(FPointA);
    protected byte[] m_buf = new byte[m_lenb];
    private int m_cnt;
    private int m_cur = -1;
    private FPointA m_pt = new FPointA();

    /// <summary>
    /// If you set this to true then the enumerator will operate in memory, only.
    /// Otherwise (default) the FPointAFEnumerator will create a temporary file in the local application data folder
    /// Preferential for large amounts of data 
    /// </summary>
    public static bool UseMemory= false;

    public FPointAFEnumerator()
    { if(UseMemory)
      { m_ms= new MemoryStream(1024);
      }
      else
      { string folder= Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        folder= Path.Combine(folder, "Temp");
        if(!Directory.Exists(folder))
        { Directory.CreateDirectory(folder);
        }
        
        string pfx= "tf", file;
        string sfx= ".tmp";
        int n=0;
        do
        { file= pfx+n++.ToString();
          m_file= Path.Combine(folder, file+sfx);
        }while(File.Exists(m_file));
        
        m_fs= File.Create(m_file);
      }
    }
    
    ~FPointAFEnumerator()
    { if(m_fs!=null)
      { m_fs.Close();
        // The file is only deleted when the finalizer runs, since there is no Dispose.
        File.Delete(m_file);
      }
      else if(m_ms!=null)
      { m_ms.Close();
      }
    }
    
    /// <summary>
    /// The struct is copied byte for byte through a pointer, so FPointA must stay blittable with no
    /// reference fields.
    /// </summary>
    public unsafe void AddPoint(FPointA fp)
    { FPointA* pf= &fp;
      Marshal.Copy((IntPtr)pf, m_buf, 0, m_lenb);
      // Points are appended at the end and a read position left by MoveNext is kept. The file
      // is moved only when a read left it short of the end, since a seek flushes its buffer.
      long end= (long)m_cnt*m_lenb;
      if(m_fs!=null)
      { long pos= m_fs.Position;
        if(pos!=end) m_fs.Position= end;
        m_fs.Write(m_buf, 0, m_lenb);
        if(pos!=end) m_fs.Position= pos;
      }
      else
      { long pos= m_ms.Position;
        m_ms.Position= end;
        m_ms.Write(m_buf, 0, m_lenb);
        m_ms.Position= pos;
      }
      m_cnt++;
    }
    
    public int Count
    { get{return m_cnt;}
    }
    
    public int Curr
    { get{return m_cur;}
    }
    
    public unsafe bool MoveNext()
    { if(m_cnt==0 || ++m_cur>=m_cnt)
      { return false;
      }
      if(m_fs!=null)
      { if(m_cur==0)
        { m_fs.Seek(0, SeekOrigin.Begin);
        }
        // Reads continue from the current position; after Reset the first MoveNext rewinds.
        m_fs.Read(m_buf, 0, m_lenb);
      }
      else
      { if(m_cur==0)
        { m_ms.Seek(0, SeekOrigin.Begin);
        }
        m_ms.Read(m_buf, 0, m_lenb);
      }
      fixed(FPointA* pf = &m_pt)
      { Marshal.Copy(m_buf, 0, (IntPtr)pf, m_lenb);
      }
      return true;
    }
    
    public object Current
    { get{return m_pt;}
    }
    
    public void Reset()
    { m_cur= -1;
    }

  }
}
