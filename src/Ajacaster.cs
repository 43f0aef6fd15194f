/*
 * Wraps native objects, each reached through a heap-allocated shared_ptr, in disposable managed
 * classes. Ajacaster and Tricaster share the same code. Each creates a native tricaster and keeps
 * a status delegate in a GCHandle. It stores that handle's pointer in the native statusCallback,
 * so native status strings can raise StatusEvent. WebSource wraps a native source and has no
 * callback. Dispose(true) releases native memory, frees the handle and suppresses finalization,
 * while the finalizer releases native memory only.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using std;
using WebCasterCore;

namespace WebCaster.API
{
    public unsafe partial class Ajacaster : IDisposable
    {
        public event EventHandler<StatusEventArgs> StatusEvent;
        /// <summary>
        /// Heap shared_ptr owning the native object; set to null once released, which is what makes
        /// repeated release calls do nothing.
        /// </summary>
        unsafe std.shared_ptr<ITricaster>* pImpl;
        /// <summary>
        /// Holds the status delegate while native code keeps its pointer; freed only on explicit
        /// Dispose.
        /// </summary>
        GCHandle fnHandle;

        public Ajacaster()
        {
            pImpl = Module1.CreateTricaster();
            // The delegate wraps each status string in StatusEventArgs and raises StatusEvent with
            // this instance as sender.
            this.fnHandle = GCHandle.Alloc(new Action<string>(status => this.raise_StatusEvent(this, new StatusEventArgs(status))));
            // ToIntPtr yields an opaque value native code can turn back into the delegate; it
            // stays valid only while fnHandle is allocated.
            this.getImpl()->statusCallback = GCHandle.ToIntPtr(this.fnHandle);
        }

        ~Ajacaster()
        {
            Dispose(false);
        }

        void ReleaseNative()
        {
            std.shared_ptr<ITricaster>* current = pImpl;
            if (current != null)
            {
                // Destroys the shared_ptr before its storage is deleted; pImpl is cleared last so
                // later calls skip this block.
                Module1.Tricaster_dtor(current);
                Module1.delete(current, 16uL);
                pImpl = null;
            }
        }

        void ReleaseManaged()
        {
            this.ReleaseNative();
            // The IsAllocated check stops a second Dispose from calling Free again, which would
            // throw InvalidOperationException.
            if (this.fnHandle.IsAllocated) this.fnHandle.Free();
        }

        [SpecialName]
        protected void raise_StatusEvent(Object sender, StatusEventArgs e) { var handler = StatusEvent; if (handler != null) handler(sender, e); }

        unsafe WebCasterCore.ITricaster* getImpl()
        {
            // Returns the raw object the shared_ptr points to.
            return Module1.operator_arrow(pImpl);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Native memory is already released, so the finalizer must not run again.
            System.GC.SuppressFinalize(this);
        }
    }

    public unsafe partial class WebSource : ISource, IDisposable
    {
        /// <summary>
        /// Null once released; ReleaseNative checks it so release happens only once.
        /// </summary>
        unsafe std.shared_ptr<WebCasterCore.ISource>* pImpl;

        public WebSource()
        {
            pImpl = Module1.CreateSource();
        }

        ~WebSource()
        {
            Dispose(false);
        }

        void ReleaseManaged()
        {
            this.ReleaseNative();
        }

        void ReleaseNative()
        {
            std.shared_ptr<WebCasterCore.ISource>* current = pImpl;
            if (current != null)
            {
                // Destructs before deleting storage, then clears pImpl, as in Ajacaster.
                Module1.WebSource_dtor(current);
                Module1.delete(current, 16uL);
                pImpl = null;
            }
        }

        unsafe WebCasterCore.ISource* getImpl()
        {
            return Module1.operator_arrow(pImpl);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }

    public unsafe partial class Tricaster : IDisposable
    {
        public event EventHandler<StatusEventArgs> StatusEvent;
        unsafe std.shared_ptr<ITricaster>* pImpl;
        GCHandle fnHandle;

        /// <summary>
        /// Same sequence as Ajacaster: create native object, keep delegate in a GCHandle, hand its
        /// pointer to statusCallback.
        /// </summary>
        public Tricaster()
        {
            pImpl = Module1.CreateTricaster();
            this.fnHandle = GCHandle.Alloc(new Action<string>(status => this.raise_StatusEvent(this, new StatusEventArgs(status))));
            this.getImpl()->statusCallback = GCHandle.ToIntPtr(this.fnHandle);
        }

        ~Tricaster()
        {
            Dispose(false);
        }

        void ReleaseNative()
        {
            std.shared_ptr<ITricaster>* current = pImpl;
            if (current != null)
            {
                Module1.Tricaster_dtor(current);
                Module1.delete(current, 16uL);
                pImpl = null;
            }
        }

        void ReleaseManaged()
        {
            this.ReleaseNative();
            if (this.fnHandle.IsAllocated) this.fnHandle.Free();
        }

        [SpecialName]
        protected void raise_StatusEvent(Object sender, StatusEventArgs e) { var handler = StatusEvent; if (handler != null) handler(sender, e); }

        unsafe WebCasterCore.ITricaster* getImpl()
        {
            return Module1.operator_arrow(pImpl);
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                this.ReleaseManaged();
            }
            else
            {
                this.ReleaseNative();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }
    }
}
