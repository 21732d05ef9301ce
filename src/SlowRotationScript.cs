/*
 * Slowly tumbles an object about a random axis at a random speed while keeping it anchored at its
 * start position.
 */
using UnityEngine;


public class SlowRotationScript : MonoBehaviour {

    Vector3 rotAxis;
    float rotSpeed;

    Vector3 startPos;

    MeshRenderer theMeshRenderer;

    void Start () {
        theMeshRenderer = GetComponent<MeshRenderer>();

        rotAxis = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), Random.Range(-1f, 1f)).normalized;
        rotSpeed = Random.Range(0.01f, 0.15f);

        startPos = transform.position;
    }

    void Update () {

        transform.Rotate(rotAxis, rotSpeed * RootScript.timescale);
        // Snapping back to `startPos` first stops the z push below from accumulating. It is
        // recomputed from each frame's bounds so the mesh never extends below z = 6.
        transform.position = startPos; 

        if (theMeshRenderer.bounds.min.z < 6) {
            transform.position += Vector3.forward * (6 - theMeshRenderer.bounds.min.z);
        }
    }
}
