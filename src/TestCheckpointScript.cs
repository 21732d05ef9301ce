/*
 * Test component for the checkpoint system. It registers itself in
 * CheckpointHandlerScript.componentsToHandle, subscribes empty save and load callbacks, and holds
 * an int array and a Vector2 list with fixed starting contents. Pressing F8 scrambles both, so the
 * current state differs from those starting values.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestCheckpointScript : MonoBehaviour
{
    int[] testArray = new int[5];
    List<Vector2> testList = new List<Vector2>();

    void CheckpointSaved()
    {
    }

    void CheckpointLoaded()
    {
    }

    /// <summary>
    /// Sets a recognisable starting state: 12345 at index 2 of the array, and five list entries of
    /// one to five times Vector2.one.
    /// </summary>
    void Start()
    {
        testArray[2] = 12345;

        testList.Add(Vector2.one);
        testList.Add(Vector2.one * 2);
        testList.Add(Vector2.one * 3);
        testList.Add(Vector2.one * 4);
        testList.Add(Vector2.one * 5);
        CheckpointHandlerScript.componentsToHandle.Add(this);
        CheckpointHandlerScript.CheckpointSaved.AddListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.AddListener(CheckpointLoaded);
    }

    /// <summary>
    /// Removes the listeners added in Start, so the shared events stop calling into this object
    /// once it is destroyed.
    /// </summary>
    void OnDestroy()
    {
        CheckpointHandlerScript.CheckpointSaved.RemoveListener(CheckpointSaved);
        CheckpointHandlerScript.CheckpointLoaded.RemoveListener(CheckpointLoaded);
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.F8))
        {
            for (int i = 0; i < testArray.Length; i++)
            {
                testArray[i] = Random.Range(0, 100);
            }

            // A new list object replaces the old one, holding eleven random entries instead of
            // five, so both the reference and the count change.
            testList = new List<Vector2>();

            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
            testList.Add(Vector2.one * Random.value);
        }
    }
}
