using System;
using System.Runtime.InteropServices;

namespace PowerMonitor.Common
{
  internal class MemData 
    {
        #region Win32 内存映射用到的函数
        #region Win32函数声明
        [DllImport("user32.dll",CharSet=CharSet.Auto)]
        public static extern IntPtr SendMessage(
            IntPtr   hWnd,
        // handle to destination window
            Int32  Msg,
            // message
            Int32   wParam,
            // first message parameter
            IntPtr lParam );
        // second message parameter
        [DllImport("Kernel32.dll",CharSet=CharSet.Auto)]
        public static extern IntPtr CreateFileMapping(
            int   hFile,
        // handle to file  
            IntPtr lpAttributes,
        // security
            ePageAccess flProtect,
        // protection
            UInt32 dwMaxSizeHi,
        // high-order DWORD of size
            UInt32 dwMaxSizeLow,  
        // low-order DWORD of size 
            string  lpName
        // object name
            ); 
        [DllImport("Kernel32.dll",CharSet=CharSet.Auto)]
        public static extern IntPtr OpenFileMapping(
            eFileAccess fileAccess,
            [MarshalAs(UnmanagedType.Bool)] 
            bool bInheritHandle,
            string lpName
            );
        [DllImport("Kernel32.dll",CharSet=CharSet.Auto)]
        public static extern IntPtr MapViewOfFile(
            IntPtr  hFileMapping, 
        // file-mapping object to map    
            eFileAccess dwDesiredAccess, 
        // access mode 
            UInt32 dwFileOffsetHigh,
        // high-order DWORD of offset
            UInt32 dwFileOffsetLow,
        // low-order DWORD of offset
            UInt32 dwNumberOfBytesToMap
        // number of bytes to map
            ); 
        [DllImport("Kernel32.dll",CharSet=CharSet.Auto)]
        public  static extern bool   UnmapViewOfFile(IntPtr pvBaseAddress
        ); 
        [DllImport("Kernel32.dll",CharSet=CharSet.Auto)]
        public static extern Boolean CloseHandle(IntPtr handle );
        [DllImport("kernel32")]
        public static extern int GetLastError();
    #endregion
    #endregion

    private string m_strName=System.DateTime.Now.ToString("YYYY-mm-DD HH:MM:SS");
        private IntPtr m_hSharedMemoryFile=System.IntPtr.Zero;
        private IntPtr m_pwData=System.IntPtr.Zero;
        private bool m_bInit;
        private long m_MemSize;
        private const Int32 ERROR_ALREADY_EXISTS = 183;
        private const Int32 INVALID_HANDLE_VALUE = -1;
        // View offsets must be a multiple of the allocation granularity, 64 KiB on Windows.
        private const UInt32 ALLOCATION_GRANULARITY = 0x10000;


        public MemData(string strName,long lngSize)
        {

            m_strName = strName;
            m_bInit=CreateFileMapping(lngSize);
        }
        /// <summary>
        /// The finalizer releases the view and mapping handle if Dispose-style cleanup was never
        /// called.
        /// </summary>
        ~MemData()
        {
            Close();
        }
        #region 创建内存映射文件
        public bool CreateFileMapping(long lngSize)
        {
            // Sizes that are zero, negative or above 0x800000 (8 MiB) are replaced by 8 MiB. The
            // size therefore always fits the low DWORD passed below.
            if(lngSize<=0 || lngSize>0x800000)
            {
                lngSize =0x800000;
            }
            m_MemSize = lngSize;
            if(m_strName.Length>0)
            {
                // An existing mapping with the same name is opened first, so several processes
                // share one block. The size passed here only applies when this call creates the
                // block.
                m_hSharedMemoryFile = OpenFileMapping
                    (
                    eFileAccess.FILE_MAP_ALL_ACCESS,
                    false,
                    m_strName
                    );
                if(m_hSharedMemoryFile == System.IntPtr.Zero)
                {
                    // INVALID_HANDLE_VALUE as the file handle makes the mapping backed by the
                    // paging file instead of a disk file.
                    m_hSharedMemoryFile = CreateFileMapping
                        (
                        INVALID_HANDLE_VALUE,
                        System.IntPtr.Zero,
                        ePageAccess.PAGE_READWRITE ,
                        0,
                        (uint)lngSize,
                        m_strName
                        );
                    // Failing to create the mapping throws rather than returning false. An empty
                    // name is the only case that returns false.
                    if(m_hSharedMemoryFile == System.IntPtr.Zero)
                    {
                        m_bInit=false;
                        throw new Exception("创建共享内存失败,程序无法正常运行！");
                    }
                }
            }
            else
            {
                return false;
            }
            // Read and Write copy through this view of the whole block; Close unmaps it.
            m_pwData = OpenMapping(eFileAccess.FILE_MAP_ALL_ACCESS, 0, (UInt32)lngSize);
            return true;
        }
        #endregion
        #region 打开内存映射文件
        public IntPtr  OpenMapping(eFileAccess fileAccess,UInt32 lngAddr,UInt32 lngSize)
        {
            if(m_hSharedMemoryFile==System.IntPtr.Zero)
                return System.IntPtr.Zero;
            // Only the low DWORD of the offset is passed. Windows requires the offset to be a
            // multiple of the system allocation granularity, otherwise the call fails.
            IntPtr  Ptr=MapViewOfFile(m_hSharedMemoryFile,fileAccess,0,lngAddr,lngSize);
            // The error code is read straight after the call so later API calls cannot overwrite
            // it.
            int lastError = GetLastError();
            if(Ptr==System.IntPtr.Zero)
            {
                // On failure the mapping handle is closed and the field cleared, so later calls on
                // this object return no view instead of using a closed handle.
                CloseHandle(m_hSharedMemoryFile);
                m_hSharedMemoryFile = System.IntPtr.Zero;
                throw new Exception("打开内存共享文件失败！"+lastError.ToString("X4"));
            }
            return Ptr;
        }
        #endregion
        #region 关闭文件映射
        public void Close()
        {
            // Nothing is released when the constructor did not complete initialisation, or twice
            // when Close already ran.
            if(m_bInit==true)
            {
                UnmapViewOfFile(m_pwData);
                CloseHandle(m_hSharedMemoryFile);
                m_bInit=false;
            }
        }
        #endregion
        #region 读取数据
        /// <summary>
        /// 读取数据
        /// </summary>
        /// <param name="bytData">返回的数据</param>
        /// <param name="lngAddr">内存地址</param>
        /// <param name="lngSize">数据长短</param>
        /// <returns></returns>
        public bool Read(ref byte[] bytData,int lngAddr,int lngSize)
        {
            // The range check rejects any copy that would run past the mapped size.
            if(lngAddr+lngSize>m_MemSize)
            {
                return false;
            }
            if(m_bInit==true)
            {
                Marshal.Copy(IntPtr.Add(m_pwData,lngAddr),bytData,0,lngSize);
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 写入数据
        public bool Write(byte[] bytData, int lngAddr, int lngSize)
        {
            if(lngAddr+lngSize>m_MemSize)
            {
                return false;
            }
            if(m_bInit==true)
            {
                Marshal.Copy(bytData,0,IntPtr.Add(m_pwData,lngAddr),lngSize);
            }
            else
            {
                return false;
            }
            return true;
        }
        #endregion
        #region 以对象的方式写入数据
        public bool WriteObject<T>(Int32 Addr,T Item) where T:struct 
        {
            if(m_bInit==true)
            {
                // Each call maps a view from the granularity boundary at or below Addr up to the
                // end of T, writes the value at Addr, then unmaps it again.
                UInt32 size =(UInt32)Marshal.SizeOf(typeof(T));
                UInt32 off =(UInt32)Addr % ALLOCATION_GRANULARITY;
                IntPtr Ptr=OpenMapping(eFileAccess.FILE_MAP_WRITE, (UInt32)Addr - off, size + off);
                // Passing true releases any unmanaged memory the old contents at Addr referenced
                // before it is overwritten.
                Marshal.StructureToPtr(Item,IntPtr.Add(Ptr,(int)off),true);
                UnmapViewOfFile(Ptr);
                return true;
            }
            return false;
        }
        #endregion
        #region 以对象的方式读取数据
        /// <summary>
        /// Throws instead of returning a default value when the object is not initialised, so
        /// callers cannot mistake a failure for zeroed data.
        /// </summary>
        public T ReadObject<T>(Int32 Addr) where T:struct
        {
            if(m_bInit==true)
            {
                UInt32 size=(UInt32)Marshal.SizeOf(typeof(T));
                // Each read maps a fresh read-only view, aligned as in WriteObject, and unmaps it
                // after the copy.
                UInt32 off=(UInt32)Addr % ALLOCATION_GRANULARITY;
                IntPtr Ptr=OpenMapping(eFileAccess.FILE_MAP_READ, (UInt32)Addr - off,size + off);
                if(System.IntPtr.Zero!=Ptr)
                {
                    T Item=(T)Marshal.PtrToStructure(IntPtr.Add(Ptr,(int)off),typeof(T));
                    UnmapViewOfFile(Ptr);
                    return Item;
                }
                else
                {
                    throw new Exception("共享内存数据读取失败！");
                }
            }
            else
            {
                throw new Exception("共享内存数据读取失败！");
            }
        }
        #endregion
        #region 常用枚举定义
        //MapViewOfFile 的打开方式
        public enum eFileAccess :int
    {
        //复制
        FILE_MAP_COPY       = 0x0001,
            //修改
        FILE_MAP_WRITE   = 0x0002,

        //读
        FILE_MAP_READ = 0x0004,

        //读写
        FILE_MAP_ALL_ACCESS = 0x0002 | 0x0004
    }
        //CreateFileMapping 打开方式
        public enum ePageAccess:int
    {
        //只读
        PAGE_READONLY= 0x02,
        //读写
        PAGE_READWRITE= 0x04,
        //复制
        PAGE_WRITECOPY= 0x08 ,
        //执行
        PAGE_EXECUTE= 0x10 ,
        //读执行
        PAGE_EXECUTE_READ= 0x20,
        //读写执行
        PAGE_EXECUTE_READWRITE	= 0x40
    }
        //CreateFileMapping 的附加属性
        public enum eSEC_Flag:int
    {
        //提交
        SEC_COMMIT	= 0x8000000,
        //图片
        SEC_IMAGE	= 0x1000000,
        //不缓存
        SEC_NOCACHE = 0x10000000 ,
        //保留
        SEC_RESERVE	 = 0x4000000
    }
        #endregion
    }

}
