// Stand-in for the native side, which can't be had here: the WebCasterCore devices and sources and
// the C++ runtime (std::shared_ptr, operator delete). Real native memory; Status plays the device.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using WebCasterCore;

namespace std
{
    public unsafe struct aj { public ITricaster* ptr; }
    public unsafe struct ak { public ISource* ptr; }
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

    public static std.aj* CreateTricaster()
    {
        std.aj* impl = (std.aj*)allocate(16);
        impl->ptr = (ITricaster*)allocate(sizeof(ITricaster));
        devices.Add((IntPtr)impl->ptr);
        return impl;
    }

    public static std.ak* CreateSource()
    {
        std.ak* impl = (std.ak*)allocate(16);
        impl->ptr = (ISource*)allocate(sizeof(ISource));
        return impl;
    }

    public static ITricaster* operator_arrow(std.aj* impl) => impl->ptr;
    public static ISource* operator_getImpl(std.ak* impl) => impl->ptr;

    public static void Tricaster_dtor(std.aj* impl)
    {
        devices.Remove((IntPtr)impl->ptr);
        delete(impl->ptr, 8uL);
    }

    public static void WebSource_dtor(std.ak* impl) => delete(impl->ptr, 1uL);

    public static void Status(string line)
    {
        foreach (ITricaster* device in devices.ToArray())
            ((Action<string>)GCHandle.FromIntPtr(device->statusCallback).Target)(line);
    }
}
