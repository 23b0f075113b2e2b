/*
 * Helpers that manage unmanaged memory around native calls. SafeCoTaskMem owns a COM task-memory
 * buffer and reads strings out of it. MarshalObjectPtr copies a structure into global memory and
 * back. PinObject pins a managed object so its address stays fixed. AutoString makes native copies
 * of strings and frees them all together on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace HybridStore.TSM
{
    public class SafeCoTaskMem : SafeHandleZeroOrMinusOneIsInvalid
    {
        /// <summary>
        /// Parameterless constructor for the interop marshaller, which creates the instance itself
        /// when a native call returns this handle type.
        /// </summary>
        private SafeCoTaskMem() : base(true) { }

        /// <summary>
        /// Allocates length * 2 bytes, so length counts UTF-16 characters; for example, 256 gives
        /// 512 bytes.
        /// </summary>
        public SafeCoTaskMem(int length) : base(true)
        {
            SetHandle(Marshal.AllocCoTaskMem(length * 2));
        }

        public string GetStringAuto()
        {
            return Marshal.PtrToStringAuto(handle);
        }

        /// <summary>
        /// The overloads that take a length read exactly that many characters and do not stop at a
        /// null terminator. The overloads without one read up to the first null.
        /// </summary>
        public string GetStringUni(int length)
        {

            return Marshal.PtrToStringUni(handle, length);
        }

        public string GetStringAnsi(int length)
        {
            return Marshal.PtrToStringAnsi(handle, length);
        }

        public string GetStringUni()
        {


            return Marshal.PtrToStringUni(handle);
        }

        public string GetStringAnsi()
        {
            return Marshal.PtrToStringAnsi(handle);
        }
        /// <summary>
        /// SafeHandle calls this once, on Dispose or finalization, for a handle that is neither
        /// zero nor -1.
        /// </summary>
        protected override bool ReleaseHandle()
        {
            Marshal.FreeCoTaskMem(handle);
            return true;
        }
    }

    public class MarshalObjectPtr<T> : IDisposable
    {
        IntPtr ptr = IntPtr.Zero;

        /// <summary>
        /// Throws on null, then allocates SizeOf(T) bytes and copies the structure in. fDeleteOld
        /// is false because the memory is freshly allocated and holds nothing to free.
        /// </summary>
        public MarshalObjectPtr(T obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            ptr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(T)));
            Marshal.StructureToPtr(obj, ptr, false);
        }
        
        /// <summary>
        /// Copies the structure back out. With release=true, it also frees memory owned by
        /// marshaled fields (DestroyStructure) and the block itself, so later calls return
        /// default(T).
        /// </summary>
        public T GetObj(bool release)
        {
            if (ptr != IntPtr.Zero)
            {
                T obj = (T) Marshal.PtrToStructure(ptr, typeof(T));

                if (release)
                {
                    Marshal.DestroyStructure(ptr, typeof(T));
                    Marshal.FreeHGlobal(ptr);
                    ptr = IntPtr.Zero;
                }

                return obj;
            }

            return default(T);
        }

        public void Free()
        {
            if (ptr != IntPtr.Zero)
            {
                Marshal.DestroyStructure(ptr, typeof(T));
                Marshal.FreeHGlobal(ptr);
                ptr = IntPtr.Zero;
            }
        }

        public IntPtr GetAddress()
        {
            return ptr;
        }

        /// <summary>
        /// The class has no finalizer, so the memory is freed only through Free, Dispose or
        /// GetObj(true).
        /// </summary>
        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Free();
        }
    }

    public class PinObject<T> : IDisposable
    {
        System.Runtime.InteropServices.GCHandle gcHandle;

        /// <summary>
        /// The object stays pinned, and its address valid, until Free runs. GCHandle.Alloc throws
        /// for objects that cannot be pinned.
        /// </summary>
        public PinObject(T obj)
        {
            gcHandle = GCHandle.Alloc(obj, GCHandleType.Pinned);
        }

        public void Free()
        {
            if (gcHandle.IsAllocated)
            {
                gcHandle.Free();
                // Resetting to a default handle makes IsAllocated false, so a second Free does
                // nothing.
                gcHandle = new System.Runtime.InteropServices.GCHandle();
            }
        }

        public IntPtr GetAddress()
        {
            return gcHandle.AddrOfPinnedObject();
        }

        public void Dispose()
        {
            GC.SuppressFinalize(this);
            Free();
        }
    }

    public class AutoString : IDisposable
    {
        List<IntPtr> ptrList = new List<IntPtr>();

        /// <summary>
        /// Null becomes an empty string, so the caller always gets a valid pointer. Each pointer
        /// stays valid until Dispose frees the whole list.
        /// </summary>
        public IntPtr AddStringAnsi(string text)
        {
            if (text == null)
            {
                text = "";
            }

            IntPtr text_ptr = Marshal.StringToHGlobalAnsi(text);

            ptrList.Add(text_ptr);

            return text_ptr;
        }
        
        public IntPtr AddStringUni(string text)
        {
            if (text == null)
            {
                text = "";
            }

            IntPtr text_ptr = Marshal.StringToHGlobalUni(text);
         
            ptrList.Add(text_ptr);

            return text_ptr;
        }

        ~AutoString()
        {
            Dispose(false);
        }

        /// <summary>
        /// Frees only unmanaged memory, so it does the same work from the finalizer and from
        /// Dispose. Clearing the list keeps a second call from freeing the same pointers twice.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            foreach (IntPtr ptr in ptrList)
            {
                Marshal.FreeHGlobal(ptr);
            }

            ptrList.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
