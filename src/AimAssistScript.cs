/*
 * Keeps a registry of aim targets: each instance adds itself to a static list in Awake.
 * GetClosestTarget scans that list for the target whose aim point lies closest to a ray from
 * checkFrom along dir. A target must exist and be active and enabled, must not be in the ignore
 * list, and must have no ButtonSwitchScript when ignoreButtons is set. It must also lie within
 * maxDist and inside the snap range, with no solid collider between it and checkFrom unless
 * obstructions are ignored.
 */
using System.Collections.Generic;
using UnityEngine;

public class AimAssistScript : MonoBehaviour
{
    static List<AimAssistScript> allAimAssistScripts = new List<AimAssistScript>();
    public Vector2 aimOffset = Vector2.zero;

    public static Vector2 GetClosestTarget(Vector2 checkFrom, float maxDist, Vector2 dir, float snapRange, out AimAssistScript targetAimAssistScript, List<AimAssistScript> ignoreAimAssistScript = null, bool ignoreButtons = false, bool ignoreObstructions = false)
    {
        float snapRangeToUse = snapRange;
        // (-999, -999) is returned, with a null targetAimAssistScript, when no target qualifies.
        Vector2 closesAimPoint = Vector2.one * -999;
        targetAimAssistScript = null;

        foreach (AimAssistScript aimAssistScript in allAimAssistScripts)
        {
            if (aimAssistScript && aimAssistScript.isActiveAndEnabled && (ignoreAimAssistScript == null || !ignoreAimAssistScript.Contains(aimAssistScript)))
            {
                if (!ignoreButtons || aimAssistScript.transform.GetComponent<ButtonSwitchScript>() == null)
                {
                    Vector2 aimPos = aimAssistScript.GetAimPos();
                    float distToTarget = Vector2.Distance(checkFrom, aimPos);
                    if (distToTarget < maxDist)
                    {
                        // dir is scaled by the target's distance, so it is expected to be unit
                        // length. The gap is measured between that point on the ray and the aim
                        // point: a target 10 units away at 90 degrees to dir gives about 14.1, and
                        // one straight ahead gives 0.
                        float distToRay = Vector2.Distance(checkFrom + dir * distToTarget, aimPos);
                        if (distToRay < snapRangeToUse)
                        {
                            // A hit on the target's own transform still counts as a clear line.
                            // ignoreObstructions skips the check.
                            var hit = Physics2D.Linecast(checkFrom, aimPos, (int)LayerMasks.solid);
                            if (ignoreObstructions || !hit || hit.transform == aimAssistScript.transform)
                            {
                                // Shrinking the threshold to this gap means later entries must lie
                                // even closer to the ray. The result is the best-aligned target,
                                // not the nearest one.
                                snapRangeToUse = distToRay;
                                closesAimPoint = aimPos;
                                targetAimAssistScript = aimAssistScript;
                            }
                        }
                    }
                }
            }
        }
        return closesAimPoint;
    }
    public Vector2 GetAimPos()
    {
        // aimOffset is in local space, so the aim point follows the object's rotation and scale.
        return transform.TransformPoint(aimOffset);
    }
    private void Awake()
    {
        allAimAssistScripts.Add(this);
    }
    void Start()
    {
        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void Update()
    {

    }
    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawSphere(transform.TransformPoint(aimOffset), .1f);
    }
}
