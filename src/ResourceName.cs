/*
 * Wraps a native resource name, which is either a small integer identifier or a pointer to a
 * string, and can turn it back into a pointer. A string name is copied into unmanaged memory on
 * the first read of Value, and Free, Dispose or the finalizer releases that copy.
 */
using System;
using System.Runtime.InteropServices;

namespace ZensaLix
{
    public class ResourceName : IDisposable
    {
        internal int? Id
        {
            get { return _id; }
            private set { _id = value; }
        }
        internal string Name
        {
            get { return _name; }
            private set { _name = value; }
        }
        internal IntPtr Value
        {
            get
            {
                if (IsIntResource)
                    return new IntPtr(Id.Value);
                else
                {
                    // The buffer is allocated once and then reused until Free sets it back to
                    // zero.
                    if (_value == IntPtr.Zero)
                        _value = Marshal.StringToHGlobalAuto(Name);
                    return _value;
                }
            }
            private set { _value = value; }
        }
        internal bool IsIntResource { get { return Id.HasValue; } }

        private int? _id;
        private string _name;
        private IntPtr _value;

        internal ResourceName(IntPtr lpName)
        {
            // A value with no bits above the low 16 is an integer identifier; for example, pointer
            // value 5 gives Id 5, and ToString returns "#5".
            if ((lpName.ToInt64() >> 16) == 0)
            {
                this.Id = lpName.ToInt32();
                this.Name = null;
            }
            else
            {
                this.Id = null;
                this.Name = Marshal.PtrToStringAuto(lpName);
            }
        }


        ~ResourceName()
        {
            Dispose();
        }


        public override string ToString()
        {
            return IsIntResource ? "#" + Id.ToString() : Name;
        }

        public void Free()
        {
            if (_value != IntPtr.Zero)
                try
                {
                    Marshal.FreeHGlobal(_value);
                }
                catch
                {
                }
            // Resetting the field means a second Free skips the release, and a later Value read
            // allocates a new buffer.
            _value = IntPtr.Zero;
        }

        public void Dispose()
        {
            Free();
        }
    }
}
