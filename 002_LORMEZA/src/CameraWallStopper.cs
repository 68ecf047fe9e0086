/*
 * A Cinemachine extension that keeps the camera a set distance from walls. After pipeline stages,
 * it sphere-casts forward, left and right from the camera, up to width, against layerMask. On a
 * hit it adds a position correction that holds the camera width away from the wall and remembers
 * the clamped coordinate and a contact flag. The next callback casts from those remembered values,
 * so a held camera keeps probing from where it was stopped. All checks are skipped whenever the
 * confiner has already displaced the camera.
 */
using Cinemachine;
using UnityEngine;

public class CameraWallStopper : CinemachineExtension
{
    public float width;
    public float maxCorrectSpeed = 2;
    public LayerMask layerMask;

    public CinemachineConfiner confiner;

    /// <summary>
    /// These are the clamp values from the previous callback; each is read only while its matching
    /// wall flag is set.
    /// </summary>
    float minX, maxX, maxZ;
    bool onLeftWall, onRightWall, onFrontWall;

    protected override void PostPipelineStageCallback(CinemachineVirtualCameraBase vcam, CinemachineCore.Stage stage, ref CameraState state, float deltaTime)
    {
        // Cast origin: on an axis with a wall contact, the remembered clamp value replaces the
        // current corrected position.
        Vector3 checkPos = new Vector3(onLeftWall ? minX : onRightWall ? maxX : state.CorrectedPosition.x, state.CorrectedPosition.y, onFrontWall ? maxZ : state.CorrectedPosition.z);
        // When the confiner moved the camera, all three checks fall through to their else
        // branches, clearing every wall flag.
        bool confineModsMovement = confiner.m_BoundingVolume != null && confiner.CameraWasDisplaced(vcam);

        // The front check runs only if the raw z is at or past the probe z. Example: with width 1
        // and a hit at z=10, maxZ becomes 9 and the correction moves the camera to the hit point
        // pulled back by 1.
        if (!confineModsMovement && state.RawPosition.z >= checkPos.z && Physics.SphereCast(checkPos, 0.05f, Vector3.forward, out RaycastHit forwardHit, width, layerMask))
        {
            maxZ = forwardHit.point.z - width;
            state.PositionCorrection += forwardHit.point + Vector3.back * width - state.CorrectedPosition;
            onFrontWall = true;
        }
        else
        {
            // This fallback is never read, because the flag is false until a hit sets a real
            // limit.
            maxZ = transform.position.z;
            onFrontWall = false;
        }
        // Left-side mirror: it limits minX to width to the right of the hit.
        if (!confineModsMovement && state.RawPosition.x <= checkPos.x && Physics.SphereCast(checkPos, 0.05f, Vector3.left, out RaycastHit leftHit, width, layerMask))
        {
            minX = leftHit.point.x + width;
            state.PositionCorrection += leftHit.point + Vector3.right * width - state.CorrectedPosition;
            onLeftWall = true;
        }
        else
        {
            minX = transform.position.x;
            onLeftWall = false;
        }

        // Right-side mirror; when the raw x equals the probe x, both side checks can apply in one
        // callback.
        if (!confineModsMovement && state.RawPosition.x >= checkPos.x && Physics.SphereCast(checkPos, 0.05f, Vector3.right, out RaycastHit rightHit, width, layerMask))
        {
            maxX = rightHit.point.x - width;
            state.PositionCorrection += rightHit.point + Vector3.left * width - state.CorrectedPosition;
            onRightWall = true;
        }
        else
        {
            maxX = transform.position.x;
            onRightWall = false;
        }
    }
}
