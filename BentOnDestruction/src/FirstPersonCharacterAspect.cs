/*
 * Defines an ECS aspect that groups a character's kinematic controller data with its first-person
 * component and control data. It also acts as the callback processor that the kinematic character
 * update invokes. Collision filtering goes through the hit's physics material, dynamic-hit masses
 * are left untouched, and the interface callbacks route to this struct's own same-named methods.
 */
using Unity.CharacterController;
using Unity.Entities;

/// <summary>
/// This aspect represents an FPS character. It wraps a KinematicCharacterAspect and acts as its FPS-specific processor.
/// </summary>
public readonly partial struct FirstPersonCharacterAspect : IAspect, IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>
{
	public readonly KinematicCharacterAspect CharacterAspect;
	public readonly RefRW<FirstPersonCharacterComponent> CharacterComponent;
	public readonly RefRW<FirstPersonCharacterControl> CharacterControl;

	public bool CanCollideWithHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit)
	{
		// Whether a hit counts for collision is decided solely by its physics material.
		return PhysicsUtilities.IsCollidable(ref hit.Material);
	}

	/// <summary>
	/// The empty body leaves both mass values exactly as the caller passed them in.
	/// </summary>
	public void OverrideDynamicHitMasses(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref Unity.Physics.PhysicsMass characterMass, ref Unity.Physics.PhysicsMass otherMass, BasicHit hit)
	{
	}

	bool IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.CanCollideWithHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit)
	{
		// Inside an explicit implementation, the simple name resolves to the public method rather
		// than to itself, so this forwards the call without recursing.
		return CanCollideWithHit(ref context, ref baseContext, in hit);
	}
	bool IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.IsGroundedOnHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType)
	{
		return IsGroundedOnHit(ref context, ref baseContext, in hit, groundingEvaluationType);
	}
	void IKinematicCharacterProcessor<FirstPersonCharacterUpdateContext>.ProjectVelocityOnHits(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref Unity.Mathematics.float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, Unity.Mathematics.float3 originalVelocityDirection)
	{
		ProjectVelocityOnHits(ref context, ref baseContext, ref velocity, ref characterIsGrounded, ref characterGroundHit, in velocityProjectionHits, originalVelocityDirection);
	}
}
