/*
 * Runs PhysicsUpdate on every first-person character inside the package's character physics group.
 * It keeps one pair of update contexts for the system's whole life, and each update refreshes the
 * base context with the current time and physics world before any character moves.
 */
using Unity.Burst;
using Unity.CharacterController;
using Unity.Entities;
using Unity.Physics;

[UpdateInGroup(typeof(KinematicCharacterPhysicsUpdateGroup))]
[BurstCompile]
public partial struct FirstPersonCharacterPhysicsUpdateSystem : ISystem
{
    private FirstPersonCharacterUpdateContext _context;
    private KinematicCharacterUpdateContext _baseContext;

    public void OnCreate(ref SystemState state)
    {
        _context = new FirstPersonCharacterUpdateContext();
        _baseContext = new KinematicCharacterUpdateContext();
        _baseContext.OnSystemCreate(ref state);

        // These requirements keep the system idle until a character and the physics world
        // singleton both exist, so the GetSingleton call in OnUpdate cannot fail.
        state.RequireForUpdate<FirstPersonCharacterComponent>();
        state.RequireForUpdate<PhysicsWorldSingleton>();
    }

    [BurstCompile]
    public void OnUpdate(ref SystemState state)
    {
        _baseContext.OnSystemUpdate(ref state, SystemAPI.Time, SystemAPI.GetSingleton<PhysicsWorldSingleton>());
        _baseContext.EnsureCreationOfTmpCollections();

        foreach (var characterAspect in SystemAPI.Query<FirstPersonCharacterAspect>())
        {
            characterAspect.PhysicsUpdate(ref _context, ref _baseContext);
        }
    }
}
