/*
 * Each InteractScript adds itself to a static list in Awake and removes itself on destroy, so
 * other code can scan all of them. Its interaction radius is drawn as a gizmo when the object is
 * selected.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractScript : MonoBehaviour
{
    public float interactionRadius = 2;

    void Awake()
    {
        allInteractScripts.Add(this);
    }

    void OnDestroy()
    {
        allInteractScripts.Remove(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        Gizmos.DrawWireSphere(transform.position, interactionRadius);
    }


    /// <summary>
    /// Shared across every instance; entries live from Awake until OnDestroy.
    /// </summary>
    public static List<InteractScript> allInteractScripts = new List<InteractScript>();

    public static bool forceShowInteractPrompt;

    internal bool isInteracting;
}
