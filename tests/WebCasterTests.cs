/*
 * Drives devices through Module1.Status and checks that status lines reach both handlers only
 * until Dispose, that a second Dispose changes nothing, and that Module1.Live returns to its
 * starting count, including when an undisposed WebSource is finalized.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using WebCaster.API;
using Xunit;

// One class: the stand-in's state is static.
public class WebCasterTests
{
    [Fact]
    public void AjacasterStatusReachesEveryHandlerUntilDispose()
    {
        // Arguments are evaluated left to right, so Live is read before the constructor allocates.
        CheckStatusUntilDispose(Module1.Live, new Ajacaster());
    }

    [Fact]
    public void TricasterStatusReachesEveryHandlerUntilDispose()
    {
        CheckStatusUntilDispose(Module1.Live, new Tricaster());
    }

    static void CheckStatusUntilDispose(int live, dynamic device)
    {
        Module1.Status("no handler yet");
        var lines = new List<string>();
        EventHandler<StatusEventArgs> first = (sender, e) => lines.Add(e.Status), second = (sender, e) => lines.Add(e.Status.ToUpper());
        device.StatusEvent += first;
        device.StatusEvent += second;
        Module1.Status("live");
        Module1.Status("recording");
        device.Dispose();
        device.Dispose();
        Module1.Status("after dispose");
        // Each line reaches the first handler and then the second, and lines sent before
        // subscribing or after Dispose must not appear.
        Assert.Equal(new[] { "live", "LIVE", "recording", "RECORDING" }, lines);
        Assert.Equal(live, Module1.Live);
    }

    [Fact]
    public void WebSourceIsReleasedOnceByDisposeElseByFinalizer()
    {
        int live = Module1.Live;
        var source = new WebSource();
        source.Dispose();
        source.Dispose();
        Assert.Equal(live, Module1.Live);
        CreateWebSource();
        Assert.NotEqual(live, Module1.Live);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Assert.Equal(live, Module1.Live);
    }

    /// <summary>
    /// NoInlining keeps the new WebSource out of the test's frame, so GC.Collect can finalize it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    static void CreateWebSource()
    {
        new WebSource();
    }
}
