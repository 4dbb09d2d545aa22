/*
 * Two systems drive the per-character update logic. PhysicsUpdate turns the stored
 * FirstPersonCharacterControl into velocity each fixed step and moves the body. VariableUpdate
 * applies that frame's look delta to the transform rotation and to the stored view pitch. The
 * other two methods hand grounding and velocity projection to the package's default handling,
 * using this character's step and slope settings.
 */
using Unity.CharacterController;
using Unity.Entities;
using Unity.Mathematics;

public readonly partial struct FirstPersonCharacterAspect
{
	/// <summary>
	/// One fixed step: ground detection, velocity from the control (ground move, jump, or gravity
	/// while airborne), then movement with collisions.
	/// </summary>
	public void PhysicsUpdate(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext)
	{
		ref FirstPersonCharacterComponent character = ref CharacterComponent.ValueRW;
		ref FirstPersonCharacterControl control = ref CharacterControl.ValueRW;
		ref KinematicCharacterBody characterBody = ref CharacterAspect.CharacterBody.ValueRW;
		ref float3 characterPosition = ref CharacterAspect.LocalTransform.ValueRW.Position;
		float deltaTime = baseContext.Time.DeltaTime;

		CharacterAspect.Update_Initialize(in this, ref context, ref baseContext, ref characterBody, deltaTime);
		// Grounding is evaluated before the velocity is set, so the IsGrounded branch below sees
		// this step's ground state.
		CharacterAspect.Update_Grounding(in this, ref context, ref baseContext, ref characterBody, ref characterPosition);

		if (characterBody.IsGrounded)
		{
			// On ground the velocity is replaced, not added to, so releasing the input stops the
			// character at once. Example: a MoveVector of (0.5, 0, 0) with the default
			// GroundMaxSpeed of 10 gives 5 units per second along x.
			characterBody.RelativeVelocity = control.MoveVector * character.GroundMaxSpeed;
			// Jump is read only while grounded, so holding it in the air has no effect.
			if (control.Jump)
			{
				CharacterControlUtilities.StandardJump(ref characterBody, characterBody.GroundingUp * character.JumpSpeed, true, characterBody.GroundingUp);
			}
		}
		else
		{
			// In the air, gravity adds up each step while the horizontal velocity from the last
			// grounded step is kept. Example: with the default (0, -9.81, 0) and a 0.02-second
			// step, vertical speed drops by about 0.196 per step.
			characterBody.RelativeVelocity += character.Gravity * deltaTime;
		}

		CharacterAspect.Update_MovementAndDecollisions(in this, ref context, ref baseContext, ref characterBody, ref characterPosition);
	}

	/// <summary>
	/// Once a frame: the look delta's x turns the character about its up axis, y pitches the view
	/// within MinViewAngle..MaxViewAngle.
	/// </summary>
	public void VariableUpdate()
	{
		ref FirstPersonCharacterComponent character = ref CharacterComponent.ValueRW;
		float2 lookDegreesDelta = CharacterControl.ValueRO.LookDegreesDelta;
		ref quaternion characterRotation = ref CharacterAspect.LocalTransform.ValueRW.Rotation;

		// Multiplying the yaw on the right turns the character about its own up axis; a delta x of
		// 90 gives a quarter turn.
		characterRotation = math.mul(characterRotation, quaternion.RotateY(math.radians(lookDegreesDelta.x)));

		// Pitch accumulates and is clamped. With the defaults of -89 and 89, a pitch of 80 plus a
		// delta of 20 stops at 89, so the view never reaches straight up or down.
		character.ViewPitchDegrees = math.clamp(character.ViewPitchDegrees + lookDegreesDelta.y, character.MinViewAngle, character.MaxViewAngle);
		// A positive rotation about x tips the view down, so looking up is the negative angle.
		character.ViewLocalRotation = quaternion.RotateX(math.radians(-character.ViewPitchDegrees));
	}

	public bool IsGroundedOnHit(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, in BasicHit hit, int groundingEvaluationType)
	{
		FirstPersonCharacterComponent character = CharacterComponent.ValueRO;
		return CharacterAspect.Default_IsGroundedOnHit(in this, ref context, ref baseContext, in hit, in character.StepAndSlopeHandling, groundingEvaluationType);
	}

	public void ProjectVelocityOnHits(ref FirstPersonCharacterUpdateContext context, ref KinematicCharacterUpdateContext baseContext, ref float3 velocity, ref bool characterIsGrounded, ref BasicHit characterGroundHit, in DynamicBuffer<KinematicVelocityProjectionHit> velocityProjectionHits, float3 originalVelocityDirection)
	{
		FirstPersonCharacterComponent character = CharacterComponent.ValueRO;
		CharacterAspect.Default_ProjectVelocityOnHits(ref velocity, ref characterIsGrounded, ref characterGroundHit, in velocityProjectionHits, originalVelocityDirection, character.StepAndSlopeHandling.ConstrainVelocityToGroundPlane);
	}
}
