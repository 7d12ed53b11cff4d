/*
 * Reads a file sequentially through two buffers. Read serves bytes from Buf1 when Pos falls inside
 * it, waits for a pending background read, or else reads straight from the stream. A read of more
 * than 16 KB sets Eager, and StartRead may then begin an asynchronous read of the next block into
 * Buf2; Wait finishes that read and swaps Buf2 into Buf1. Seek only moves Pos and clears Eager
 * when the position changes.
 */
using System;
using System.IO;
using melvania.lib.RelPRV;


namespace melvania.processing.mflib.common
{
    public class	EagerFile
    {
        /// <summary>
        /// 1024^3 / 256 = 4,194,304 bytes, so each of the two buffers is 4 MiB.
        /// </summary>
        private const	int	LBUF		= 1024 * 1024 * 1024 / 256;
        private	        bool    UseASync    = false;

        private	TimeoutHandler	m_timeout	= new TimeoutHandler();

        private	byte[]		Buf1;
        private	byte[]		Buf2;

        private	long		Pos;

        private	long		Pos1;
        private	long		Pos2;

        private	long		FLen;
        private	long		LBuf1;
        private	long		LBuf2;

        private	bool		Eager;
        private	bool		BufReading;
        private	bool		Buf1Full;

        private	FileStream	FS;

        private	IAsyncResult	_ares;

        public long		Length		{  get { return FLen;}}
        public long		Position	{  get { return Pos; }}


        public void		Close		()
            {
            if	( FS != null )
                {
                // A pending BeginRead must be completed before the stream is closed.
                if	( BufReading )
                    {
                    Wait ();
                    }

                FS.Close ();
                }

            FS	= null;
            }

        ~EagerFile ()
            {
            Close ();
            }

        public EagerFile (string fn)
            {
            FS		= new FileStream (fn , FileMode.Open, FileAccess.Read,FileShare.Read);

            FLen	= FS.Length;

            Buf1	= new byte [LBUF];
            Buf2	= new byte [LBUF];

            Eager = BufReading = Buf1Full = false;

            Pos		= 0;
            }

        public void		Seek		(long newpos, System.IO.SeekOrigin fr)
            {
            if	( Pos != newpos )
                Eager	= false;

            Pos	= newpos;
            }

        public int		Read		(byte[] res , int ptr, int len)
            {
            // Clamps the request to the bytes left: with FLen 100, Pos 90 and len 50, only 10 are
            // read and returned.
            len		= (int)Math.Min (len , FLen - Pos);

            int		resLen	= len;

            if	( len > 16*1024 )
                Eager = true;

            while	( len > 0 )
                {
                // Example: with Pos1 1000, LBuf1 500 and Pos 1200, the copy starts at offset 200
                // and takes at most 300 bytes.
                if	( Buf1Full && Pos >= Pos1 && Pos < Pos1 + LBuf1 )
                    {
                    int	pos		= (int)(Pos - Pos1);
                    int	rlen	= (int)Math.Min (LBuf1 - pos, len);

                    len		-= rlen;

                    Pos		+= rlen;

	                Buffer.BlockCopy (Buf1 , pos , res , ptr , rlen);

	                ptr	+= rlen;
                    }
                else if	( BufReading )
                    {
                    // Wait moves the completed block into Buf1, and the loop then retries the
                    // buffer check.
                    Wait ();
                    }
                else
	                {
            		// The direct read takes the whole remainder in one call, and Buf1Full is
            		// cleared so StartRead starts from Pos.
            		FS.Seek (Pos , SeekOrigin.Begin);
                    FS.Read (res , ptr, len);

                    Pos		+= len;
                    Buf1Full	=  false;

                    break;
	                }
                }

            if	( Eager && !BufReading )
                StartRead ();

            return	resLen;
            }

        private	void	StartRead	()
            {
            // StartRead only issues a read when UseASync is true.
            if (!UseASync)
                return;
            
            long	spos	= Pos;

            // If Buf1 still holds bytes ahead of Pos, prefetching starts after its end.
            if	( Buf1Full )
                spos	= Math.Max (spos , Pos1 + LBuf1);

            int	len		= (int)Math.Min (FLen-spos, Buf2.Length);

            // At end of file there is nothing to prefetch, so eager mode stops.
            if	( len == 0 )
                {
                Eager	= false;

                return;
                }

            Pos2	= spos;
            LBuf2	= len;

            _ares		= FS.BeginRead (Buf2 , 0 , len , _Callback , this);

            BufReading	= true;
            }

        private	void	_Callback	(IAsyncResult ar)
            {
            }


        /// <summary>
        /// Blocks under a 5000 timeout, then swaps the arrays so the old Buf1 is reused for the
        /// next background read.
        /// </summary>
        private	void	Wait		()
            {
            m_timeout.Start (5000, "Read File");

            while   ( !_ares.IsCompleted )
                {
                _ares.AsyncWaitHandle.WaitOne();
                }

            m_timeout.Stop ();

            FS.EndRead (_ares);

            _ares	= null;

            byte[]		kept		= Buf1;

            Buf1Full	= true;

            Buf1		= Buf2;
            LBuf1		= LBuf2;
            Pos1		= Pos2;

            Buf2		= kept;
            BufReading	= false;
            }
        }
}
