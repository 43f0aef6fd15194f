// Stand-in for the native side: the WebCasterCore devices and sources and the C++ runtime
// (std::shared_ptr, operator delete). Real native memory; Status plays the device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using std;
using WebCasterCore;

namespace std
{
    /// <summary>
    /// Unlike std::shared_ptr, which also points to a control block that holds the reference
    /// counts, this struct holds only the object pointer.
    /// </summary>
    public unsafe struct shared_ptr<T> where T : unmanaged { public T* ptr; }
}

namespace WebCasterCore
{
    public struct ITricaster { public IntPtr statusCallback; }
    public struct ISource { }
}

public static unsafe class Module1
{
    public static int Live;
    static readonly List<IntPtr> devices = new List<IntPtr>();

    static void* allocate(int size)
    {
        Interlocked.Increment(ref Live);
        return (void*)Marshal.AllocHGlobal(size);
    }

    public static void delete(void* block, ulong size)
    {
        Marshal.FreeHGlobal((IntPtr)block);
        Interlocked.Decrement(ref Live);
    }

    public static shared_ptr<ITricaster>* CreateTricaster()
    {
        var impl = (shared_ptr<ITricaster>*)allocate(16);
        impl->ptr = (ITricaster*)allocate(sizeof(ITricaster));
        devices.Add((IntPtr)impl->ptr);
        return impl;
    }

    public static shared_ptr<ISource>* CreateSource()
    {
        var impl = (shared_ptr<ISource>*)allocate(16);
        impl->ptr = (ISource*)allocate(sizeof(ISource));
        return impl;
    }

    public static T* operator_arrow<T>(shared_ptr<T>* impl) where T : unmanaged => impl->ptr;

    public static void Tricaster_dtor(shared_ptr<ITricaster>* impl)
    {
        devices.Remove((IntPtr)impl->ptr);
        delete(impl->ptr, 8uL);
    }

    public static void WebSource_dtor(shared_ptr<ISource>* impl) => delete(impl->ptr, 1uL);

    public static void Status(string line)
    {
        foreach (ITricaster* device in devices.ToArray())
            ((Action<string>)GCHandle.FromIntPtr(device->statusCallback).Target)(line);
    }
}
