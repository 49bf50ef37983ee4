using System.Threading;
using UnityEngine;
using Xunit;

// The engine stand-in's state (frames, time, singletons) is shared, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Hub
{
    // Builds the example's scene and runs it past MidiVirtualPortCreator's start, which may wait
    // 5 s twice, so that no port is still being made when the test begins.
    public static HubScene Start()
    {
        var scene = new HubScene();
        Frames(42);
        Assert.True(SpinWait.SpinUntil(() => scene.portCreator.isVirtualPortCreated, 5000));
        return scene;
    }

    // Runs frames of a quarter second each.
    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
            MonoBehaviour.RunFrame(0.25f);
    }
}
