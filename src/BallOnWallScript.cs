/*
 * Drives a hazard that rolls along surfaces in any orientation. Each LateUpdate it raycasts along
 * its own gravity direction and snaps one unit off the hit point. It then re-aims gravity at the
 * hit collider's closest point and pushes along the surface tangent in the current xDir. The first
 * two frames without ground each zero its speed and reverse it; from the third it falls straight
 * down. It rides moving ground through a helper transform parented to that ground. It also damps
 * and rolls a child Ball, plays throttled step sounds and hits the player within 2.5 units, while
 * FakePhysics supplies speed and collision callbacks.
 */
using UnityEngine;

public class BallOnWallScript : MonoBehaviour
{
    ObjSettingsScript objSettings;

    Transform ball;
    Vector3 ballPrevPos;
    float xDir = 1;
    FakePhysics fakePhysics;
    Vector3 gravDir;
    Vector3 moveDir;
    int framesSinceRHit = 0;
    Vector2 prevRHitNormal = Vector2.zero;
    Transform followTransform;
    Vector3 prevFollowTransformPos;
    Transform groundTransform;
    bool didFollowATransform = false;

    AudioSource stepAudio;
    float audioTimer;
    static float globalAudioTimeStamp;

    private void OnFakeCollision(RaycastHit2D rHit)
    {
        // Reverses only for sideways contacts, where the offset along gravDir is under 0.3. Walls
        // therefore flip the direction while the surface underneath does not.
        if (Mathf.Abs(Vector2.Dot(rHit.point - (Vector2)transform.position, gravDir)) < .3f) xDir *= -1;
    }

    private Vector3 GetGravityDir(float radiusCheck)
    {
        // Finds the nearest point on any collider in the layer mask within radiusCheck and returns
        // the unit direction to it. Returns straight down when no collider overlaps.
        Collider2D[] cols = Physics2D.OverlapCircleAll(transform.position, radiusCheck, fakePhysics.layerMask);
        if (cols.Length > 0)
        {
            // Starts 999 units below, so any real overlap point within the radius replaces it.
            Vector3 closestPoint = Vector3.down * 999;
            Vector3 ownPos = transform.position;
            foreach (var col in cols)
            {
                Vector3 pCheck = col.ClosestPoint(ownPos);
                if ((pCheck - ownPos).sqrMagnitude < (closestPoint - ownPos).sqrMagnitude)
                {
                    closestPoint = pCheck;
                }
            }
            // Flattens z so the direction stays in the 2D plane.
            closestPoint.z = 0;
            return (closestPoint - transform.position).normalized;
        }
        return Vector3.down;
    }

    void Start()
    {
        objSettings = GetComponent<ObjSettingsScript>();
        ball = transform.Find("Ball");
        ballPrevPos = ball.position;
        stepAudio = GetComponent<AudioSource>();
        fakePhysics = GetComponent<FakePhysics>();
        fakePhysics.OnFakeCollision.AddListener(OnFakeCollision);
        gravDir = GetGravityDir(10);

        CheckpointHandlerScript.componentsToHandle.Add(this);
    }

    void LateUpdate()
    {
        if (objSettings.optionsHaveBeenUpdated)
        {
            // An option 1 value above 50 sets xDir to -1.
            xDir = objSettings.GetOptionValue(1) > 50 ? -1 : 1;
        }

        if (!LvlEditorScript.editMode)
        {
            //gravity
            var hit = Physics2D.Raycast(transform.position, gravDir, 2.5f, fakePhysics.layerMask);
            // If the straight cast misses, as at an outer corner, a second cast starts 0.1 ahead
            // in the travel direction and reaches 2.2 units to find the surface wrapping around.
            if (!hit) hit = Physics2D.Raycast(transform.position + moveDir * xDir * .1f, gravDir, 1f * 2.2f, fakePhysics.layerMask);

            //ground and ground height
            if (hit)
            {
                // gravDir is unit length here, so the centre sits one unit off the surface.
                // Gravity is then re-aimed at the collider's closest point, which carries the ball
                // around curves and corners. When that point equals the centre, the previous
                // direction stays.
                transform.position = (Vector3)hit.point - gravDir;
                Vector2 closestPoint = hit.collider.ClosestPoint(transform.position);
                if (closestPoint != (Vector2)transform.position)
                {
                    gravDir = (closestPoint - (Vector2)transform.position).normalized;
                }

                groundTransform = hit.transform;
                prevRHitNormal = hit.normal;

                // A step sound is due after every 0.8 of accumulated speed times timescale. It
                // plays only on screen and at most once per 0.05 s across all instances, using the
                // static timestamp. The accumulator resets even when the sound is skipped.
                audioTimer += fakePhysics.speed.magnitude * RootScript.timescale;
                if (audioTimer > 0.8f)
                {
                    if (CameraScript.IsPointOnScreen(transform.position) && Time.time > globalAudioTimeStamp + 0.05f)
                    {
                        stepAudio.volume = UnityEngine.Random.Range(0.6f, 1f);
                        stepAudio.pitch = UnityEngine.Random.Range(0.7f, 1.3f);
                        stepAudio.Play();
                        globalAudioTimeStamp = Time.time;
                    }

                    audioTimer = 0;
                }

                framesSinceRHit = 0;
            }
            else
            {
                prevRHitNormal = Vector2.zero;
                // The first two frames without ground stop the ball and reverse it, which tends to
                // turn it back at an edge. From the third frame it drops gravity to straight down,
                // lets go of the ground and accelerates.
                if (framesSinceRHit < 2)
                {
                    framesSinceRHit++;
                    fakePhysics.speed = Vector3.zero;
                    xDir *= -1;
                }
                else
                {
                    gravDir = Vector2.down;
                    groundTransform = null;
                    fakePhysics.speed += gravDir * 0.02f * RootScript.timescale;
                }
            }

            // Gives the tangent to the surface. For example, gravity (0,-1,0) crossed with forward
            // gives (-1,0,0), so with xDir 1 the ball moves toward -x on a floor.
            moveDir = Vector3.Cross(gravDir, Vector3.forward);
            fakePhysics.speed += moveDir * 0.0025f * xDir * RootScript.timescale;

            // The visible ball trails the body with damping, using 0.6 rather than 0.3 in frames
            // where ground motion moved the body.
            ball.position = Dampen.Damp(transform.position, ballPrevPos, didFollowATransform ? 0.6f : 0.3f);
            ballPrevPos = ball.position;
            ball.rotation = ball.rotation * Quaternion.Euler(0, 0, fakePhysics.speed.magnitude * xDir * 50 * RootScript.timescale);

            float distance = Vector2.Distance(PlayerScript.instance.transform.position, transform.position);
            // Within 8 units the player's checkpoint saving is suppressed; within 2.5 units the
            // player is hit, pushed away from the ball.
            if (distance < 8)
            {
                PlayerScript.instance.dontSaveCheckpoint = true;
            }
            if (distance < 2.5f)
            {
                PlayerScript.instance.hitScript.DoHit(true, true, 1, (PlayerScript.instance.transform.position - transform.position).normalized, Vector3.up, transform.position);
            }

            Debug.DrawLine(transform.position, transform.position + gravDir * 2, Color.green);
            Debug.DrawLine(transform.position, transform.position + moveDir, Color.blue);

            // The follow helper is created when missing, placed at the last recorded position and
            // registered for checkpoint handling.
            if (followTransform == null)
            {
                followTransform = new GameObject(transform.name + "FollowTransform").transform;
                followTransform.position = prevFollowTransformPos;
                CheckpointHandlerScript.tranformsToHandle.Add(followTransform);
            }
            // In the air the helper hangs under the level holder. On ground it is parented to the
            // ground, so any ground movement shifts it between frames, and that shift is added to
            // the ball's position.
            if (groundTransform == null)
            {
                followTransform.parent = LvlBuilderScript.instance.lvlHolder.transform;
                didFollowATransform = false;
            }
            else
            {
                followTransform.parent = groundTransform;
                Vector3 followDist = new Vector3(followTransform.position.x - prevFollowTransformPos.x, followTransform.position.y - prevFollowTransformPos.y, 0);
                transform.position += followDist;
                if (Mathf.Abs(followDist.magnitude) > float.Epsilon) didFollowATransform = true;
                else didFollowATransform = false;
            }
            // Re-anchors the helper at the new position so the next frame measures only new ground
            // motion.
            followTransform.position = transform.position;
            prevFollowTransformPos = followTransform.position;
        }
    }
}
