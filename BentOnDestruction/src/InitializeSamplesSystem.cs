using Unity.Entities;
using UnityEngine;

public partial class InitializeSamplesSystem : SystemBase
{
    [UnityEngine.Scripting.Preserve]
    protected override void OnCreate()
    {
#if !UNITY_EDITOR
        Application.targetFrameRate = 60;
#endif
        Enabled = false;
    }

    [UnityEngine.Scripting.Preserve]
    protected override void OnUpdate()
    {

    }
}
