/*
 * Runs a destructible block. When its HitScript reports a hit, it spawns an explosion, clears the
 * hit flag and deactivates itself. Entering edit mode reactivates it, and checkpoint handling
 * covers the component and its whole transform hierarchy.
 */
using UnityEngine;

public class BlockExplosiveScript : MonoBehaviour
{

    HitScript hitScript;

    private void enterEditMode()
    {
        gameObject.SetActive(true);
    }

    void Start()
    {
        hitScript = GetComponent<HitScript>();

        LvlBuilderScript.enterEditMode.AddListener(enterEditMode);
        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.AddTransformAndChildrenToHandleList(transform);
    }

    void OnDestroy()
    {
        LvlBuilderScript.enterEditMode.RemoveListener(enterEditMode);
    }

    void Update()
    {
        if (hitScript.hit)
        {
            EffectsScript.instance.Explosion(transform.position,Vector3.up,true,5);
            gameObject.SetActive(false);
            hitScript.hit = false;
        }
    }
}
