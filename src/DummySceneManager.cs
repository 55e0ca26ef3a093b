/*
 * An IScene whose awake, start and unload hooks do nothing.
 */
using UnityEngine;

public class DummySceneManager : IScene {
    protected override void doAwake()
    {
    }

    protected override void doStart()
    {
    }

    protected override void onSceneUnload()
    {
    }
}
