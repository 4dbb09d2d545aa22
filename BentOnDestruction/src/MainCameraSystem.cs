using Unity.Entities;
using Unity.Transforms;

/// <summary>
/// Each frame the main camera takes the world pose of the entity tagged MainEntityCamera (the
/// player's view), so GunSystem's Camera.main ray aims where the player looks.
/// </summary>
[UpdateInGroup(typeof(PresentationSystemGroup))]
public partial class MainCameraSystem : SystemBase
{
    protected override void OnUpdate()
    {
        var camera = UnityEngine.Camera.main;
        if (camera == null || !SystemAPI.HasSingleton<MainEntityCamera>())
            return;

        var entityLocalToWorld = SystemAPI.GetComponent<LocalToWorld>(SystemAPI.GetSingletonEntity<MainEntityCamera>());
        camera.transform.position = entityLocalToWorld.Position;
        camera.transform.rotation = entityLocalToWorld.Rotation;
    }
}
