/*
 * Snapshots the runtime state of registered objects and later writes it back, so play can return
 * to a checkpoint. Other code fills the static registration lists. SaveCheckpoint copies each
 * registered component's fields through reflection, its enabled flag, and transform placement into
 * per-instance snapshot lists. LoadCheckpoint writes those values back in a fixed order and raises
 * CheckpointLoaded. Loading does nothing until a save has run, and ClearCheckpoint turns it off
 * again; LateUpdate also binds debug keys to both calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using System.Reflection;
using System.Linq;

public class CheckpointHandlerScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so if several instances exist, the last one to wake is the one stored here.
    /// </summary>
    public static CheckpointHandlerScript instance;
    /// <summary>
    /// Components whose fields are snapshotted in full; SaveCheckpoint reads their enabled flag
    /// through a MonoBehaviour cast.
    /// </summary>
    public static List<Component> componentsToHandle = new List<Component>();
    /// <summary>
    /// Components for which only the enabled flag is saved and restored, with no field values.
    /// </summary>
    public static List<Component> componentsEnableStateOnlyToHandle = new List<Component>();
    /// <summary>
    /// May hold duplicates, since the add helper does not check; SaveCheckpoint removes them before
    /// taking the snapshot.
    /// </summary>
    public static List<Transform> tranformsToHandle = new List<Transform>();
    public static List<RectTransform> rectTransformsToHandle = new List<RectTransform>();
    public static UnityEvent CheckpointLoaded = new UnityEvent();
    public static UnityEvent CheckpointSaved = new UnityEvent();
    /// <summary>
    /// Emptied by every save, so only objects registered after the latest save are destroyed on the
    /// next load.
    /// </summary>
    public static List<GameObject> destroyOnCheckpointLoad = new List<GameObject>();
    /// <summary>
    /// Reset to 0 by LoadCheckpoint and incremented once per LateUpdate, giving the number of
    /// frames since the last load.
    /// </summary>
    public static int framesSinceCheckpointLoad;
    /// <summary>
    /// False until the first SaveCheckpoint; it guards LoadCheckpoint against reading snapshot
    /// lists that are still null.
    /// </summary>
    internal bool allowCheckpointLoad;


    /// <summary>
    /// Snapshot lists, rebuilt from scratch by every SaveCheckpoint and read by LoadCheckpoint.
    /// </summary>
    List<TransformSaveInfo> transformSaveInfos;
    List <RectTransformSaveInfo> rectTransformSaveInfos;
    List<ComponentSaveInfo> componentSaveInfos;
    /// <summary>
    /// Captures world position and rotation, local scale, parent and activeSelf of one transform at
    /// save time.
    /// </summary>
    public class TransformSaveInfo
    {
        public Transform targetTransform;
        public bool activeState;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;
        public Transform parent;
        public TransformSaveInfo (Transform tTransform)
        {
            targetTransform = tTransform;
            activeState = targetTransform.gameObject.activeSelf;
            pos = targetTransform.position;
            rot = targetTransform.rotation;
            scale = targetTransform.localScale;
            parent = targetTransform.parent;
        }
    }
    /// <summary>
    /// Same as TransformSaveInfo plus the anchor, size and pivot values that define UI layout.
    /// </summary>
    public class RectTransformSaveInfo
    {
        public RectTransform targetRectTransform;
        public bool activeState;
        public Vector3 pos;
        public Quaternion rot;
        public Vector3 scale;
        public Transform parent;
        public Vector2 anchorPos;
        public Vector2 sizeDelta;
        public Vector2 anchorMax;
        public Vector2 anchorMin;
        public Vector2 pivot;

        public RectTransformSaveInfo(RectTransform tRectTransform)
        {
            targetRectTransform = tRectTransform;
            activeState = targetRectTransform.gameObject.activeSelf;
            pos = targetRectTransform.position;
            rot = targetRectTransform.rotation;
            scale = targetRectTransform.localScale;
            parent = targetRectTransform.parent;
            anchorPos = targetRectTransform.anchoredPosition;
            sizeDelta = targetRectTransform.sizeDelta;
            anchorMax = targetRectTransform.anchorMax;
            anchorMin = targetRectTransform.anchorMin;
            pivot = targetRectTransform.pivot;
        }
    }
    /// <summary>
    /// Holds a component's enabled flag and its saved fields; the field list stays empty for
    /// enable-state-only components.
    /// </summary>
    public class ComponentSaveInfo
    {
        public Component targetComponent;
        public bool componentEnabledState;
        public List<SaveFieldInfo> saveFieldInfos = new List<SaveFieldInfo>();
        public ComponentSaveInfo(Component tComponent)
        {
            targetComponent = tComponent;
        }
    }
    /// <summary>
    /// Pairs a reflected field with the value captured for it, so loading can write it back with
    /// SetValue.
    /// </summary>
    public struct SaveFieldInfo
    {
        public FieldInfo fieldInfo;
        public object value;
        public SaveFieldInfo(FieldInfo fInfo, object v)
        {
            fieldInfo = fInfo;
            value = v;
        }
    }
    /// <summary>
    /// Unity's overloaded != treats destroyed objects as null, so this drops destroyed entries left
    /// over from a previous level by rebuilding each list with only live entries.
    /// </summary>
    public static void ClearListsFromMissingObjects()
    {
        List<Component> cs = new List<Component>();
        foreach (var component in componentsToHandle)
        {
            if (component != null)
            {
                cs.Add(component);
            }
        }
        componentsToHandle = cs;
        List<Transform> ts = new List<Transform>();
        foreach (var transform in tranformsToHandle)
        {
            if (transform != null)
            {
                ts.Add(transform);
            }
        }
        tranformsToHandle = ts;
        List<RectTransform> rts = new List<RectTransform>();
        foreach (var rectTransform in rectTransformsToHandle)
        {
            if (rectTransform != null)
            {
                rts.Add(rectTransform);
            }
        }
    }
    /// <summary>
    /// GetComponentsInChildren with true returns t itself plus every descendant, including inactive
    /// ones.
    /// </summary>
    public static void AddTransformAndChildrenToHandleList(Transform t)
    {
        foreach (Transform ct in t.GetComponentsInChildren<Transform>(true))
        {
            tranformsToHandle.Add(ct);
        }


    }
    public static void AddRectTransformAndCHildrenToHandleList(RectTransform rt)
    {
        foreach (RectTransform ct in rt.GetComponentsInChildren<RectTransform>(true))
        {
            rectTransformsToHandle.Add(ct);
        }


    }
    void Awake()
    {
        instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        // Purges destroyed references whenever a level finishes loading.
        LvlBuilderScript.levelJustLoaded.AddListener(ClearListsFromMissingObjects);
    }

    /// <summary>
    /// Disables loading without discarding the snapshot data; a new save re-enables it.
    /// </summary>
    public void ClearCheckpoint()
    {
        allowCheckpointLoad = false;
    }
    /// <summary>
    /// Builds a fresh snapshot, reset lists included, so data from a previous save is replaced
    /// rather than merged.
    /// </summary>
    public void SaveCheckpoint()
    {
        componentSaveInfos = new List<ComponentSaveInfo>();
        foreach (var component in componentsToHandle)
        {
            if (component != null)
            {
                ComponentSaveInfo c = new ComponentSaveInfo(component);
                c.componentEnabledState = (c.targetComponent as MonoBehaviour).enabled;
                // Static fields are included, so a static field is written back once per restored
                // component of that type and the last one restored wins.
                BindingFlags bindFlags = (BindingFlags)(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
                foreach(var field in component.GetType().GetFields(bindFlags))
                {
                    // Constants have no storage to write back, so they are skipped.
                    if (!field.IsLiteral)
                    {
                        if (field.FieldType.IsArray)
                        {
                            // Array.Copy makes a shallow copy: later edits to the live array's
                            // slots don't reach the snapshot, but reference elements still point
                            // at the same objects. A null array gets no entry, so loading leaves
                            // that field untouched.
                            var originalArray = (Array)field.GetValue(component);
                            if (originalArray != null)
                            {
                                Array copiedArray = Array.CreateInstance(field.FieldType.GetElementType(), originalArray.Length);
                                Array.Copy(originalArray, copiedArray, originalArray.Length);
                                c.saveFieldInfos.Add(new SaveFieldInfo(field, copiedArray));
                            }
                        }
                        else if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            var originalList = (IList)field.GetValue(component);
                            if (originalList != null)
                            {
                                // Builds a new list of the field's exact List<T> type and copies
                                // the element references into it, again a shallow copy.
                                var copiedList = (IList)Activator.CreateInstance(field.FieldType);
                                foreach (var obj in originalList)
                                    copiedList.Add(obj);

                                c.saveFieldInfos.Add(new SaveFieldInfo(field, copiedList));
                            }
                            else
                            {
                                c.saveFieldInfos.Add(new SaveFieldInfo(field, null));
                            }
                        }
                        else
                        {
                            // Value types are boxed, which copies them; for reference types only
                            // the reference is kept, so changes made inside that object are not
                            // undone by loading.
                            c.saveFieldInfos.Add(new SaveFieldInfo(field, field.GetValue(component)));
                        }
                    }
                }
                componentSaveInfos.Add(c);
            }
            
        }
        //saves the save data for components that only want enabled states
        foreach (var component in componentsEnableStateOnlyToHandle)
        {
            if (component != null)
            {
                ComponentSaveInfo c = new ComponentSaveInfo(component);
                c.componentEnabledState = (c.targetComponent as Behaviour).enabled;
                componentSaveInfos.Add(c);
            }

        }
        transformSaveInfos = new List<TransformSaveInfo>();
        // Removes duplicates from repeated registration; for example, adding the same parent twice
        // otherwise records each child twice.
        tranformsToHandle = tranformsToHandle.Distinct().ToList();
        foreach (var t in tranformsToHandle)
        {
            if (t != null)
            {
                transformSaveInfos.Add(new TransformSaveInfo(t));
            }
        }
        rectTransformSaveInfos = new List<RectTransformSaveInfo>();
        rectTransformSaveInfos = rectTransformSaveInfos.Distinct().ToList();
        foreach (var t in rectTransformsToHandle)
        {
            if (t != null)
            {
                rectTransformSaveInfos.Add(new RectTransformSaveInfo(t));
            }
        }
        destroyOnCheckpointLoad = new List<GameObject>();
        // Loading is allowed only from here on, once every snapshot list exists.
        allowCheckpointLoad = true;
        CheckpointSaved.Invoke();
    }
    /// <summary>
    /// Restores in order: spawned objects, component state, transforms, rect transforms, then the
    /// CheckpointLoaded event, so listeners see fully restored state.
    /// </summary>
    public void LoadCheckpoint()
    {
        if (allowCheckpointLoad)
        {
            framesSinceCheckpointLoad = 0;
            foreach (var go in destroyOnCheckpointLoad)
            {
                if (go != null)
                {
                    // DestroyImmediate removes the objects now rather than at end of frame, before
                    // the rest of the restore runs.
                    DestroyImmediate(go);
                }
            }
            foreach (var componentSaveInfo in componentSaveInfos)
            {
                if (componentSaveInfo.targetComponent != null)
                {
                    (componentSaveInfo.targetComponent as Behaviour).enabled = componentSaveInfo.componentEnabledState;
                    foreach (var fieldInfo in componentSaveInfo.saveFieldInfos)
                    {
                        if (fieldInfo.fieldInfo.FieldType.IsArray)
                        {
                            if (fieldInfo.value != null)
                            {
                                // Copies the stored array again before assigning it, so play after
                                // this load cannot modify the snapshot and the same checkpoint can
                                // be loaded repeatedly.
                                Array originalArray = (Array)fieldInfo.value;
                                Array copiedArray = Array.CreateInstance(fieldInfo.fieldInfo.FieldType.GetElementType(), originalArray.Length);
                                Array.Copy(originalArray, copiedArray, originalArray.Length);
                                fieldInfo.fieldInfo.SetValue(componentSaveInfo.targetComponent, copiedArray);
                            }
                            else
                            {
                                fieldInfo.fieldInfo.SetValue(componentSaveInfo.targetComponent, null);
                            }
                        }
                        else if (fieldInfo.fieldInfo.FieldType.IsGenericType && fieldInfo.fieldInfo.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                        {
                            if (fieldInfo.value != null)
                            {
                                var originalList = (IList)fieldInfo.value;
                                // Same reason as the array branch: the component gets a new list,
                                // and the saved one stays unchanged for later loads.
                                var copiedList = (IList)Activator.CreateInstance(fieldInfo.fieldInfo.FieldType);
                                foreach (var obj in originalList)
                                    copiedList.Add(obj);

                                fieldInfo.fieldInfo.SetValue(componentSaveInfo.targetComponent, copiedList);
                            } else
                            {
                                fieldInfo.fieldInfo.SetValue(componentSaveInfo.targetComponent, null);
                            }
                            


                        }
                        else
                        {
                            fieldInfo.fieldInfo.SetValue(componentSaveInfo.targetComponent, fieldInfo.value);
                        }
                    }
                }
            }
            foreach (var transformSaveInfo in transformSaveInfos)
            {
                if (transformSaveInfo.targetTransform != null)
                {
                    transformSaveInfo.targetTransform.position = transformSaveInfo.pos;
                    transformSaveInfo.targetTransform.rotation = transformSaveInfo.rot;
                    transformSaveInfo.targetTransform.localScale = transformSaveInfo.scale;
                    // Assigning parent keeps the world pose, so the world position and rotation
                    // set just above survive the reparenting.
                    transformSaveInfo.targetTransform.parent = transformSaveInfo.parent;
                    // Activation is restored last, after placement is fully set.
                    transformSaveInfo.targetTransform.gameObject.SetActive(transformSaveInfo.activeState);

                }
            }
            foreach (var transformSaveInfo in rectTransformSaveInfos)
            {
                if (transformSaveInfo.targetRectTransform != null)
                {
                    transformSaveInfo.targetRectTransform.position = transformSaveInfo.pos;
                    transformSaveInfo.targetRectTransform.rotation = transformSaveInfo.rot;
                    transformSaveInfo.targetRectTransform.localScale = transformSaveInfo.scale;
                    // With false, local values are kept while reparenting; the anchor, size and
                    // pivot values assigned next then restore the UI layout.
                    transformSaveInfo.targetRectTransform.SetParent(transformSaveInfo.parent, false);
                    transformSaveInfo.targetRectTransform.anchoredPosition = transformSaveInfo.anchorPos;
                    transformSaveInfo.targetRectTransform.sizeDelta = transformSaveInfo.sizeDelta;
                    transformSaveInfo.targetRectTransform.anchorMax = transformSaveInfo.anchorMax;
                    transformSaveInfo.targetRectTransform.anchorMin = transformSaveInfo.anchorMin;
                    transformSaveInfo.targetRectTransform.pivot = transformSaveInfo.pivot;
                    transformSaveInfo.targetRectTransform.gameObject.SetActive(transformSaveInfo.activeState);

                }
            }
            CheckpointLoaded.Invoke();
        }
    }

    void LateUpdate()
    {
        // Runs every frame, so after a load this counts frames from 0 upward until the next load.
        framesSinceCheckpointLoad++;

        // Debug shortcuts: they work only outside edit mode and when the root's debug mode is on.
        if (!LvlEditorScript.editMode && RootScript.rootInstance.debugMode)
        {
            if (Input.GetKeyDown(KeyCode.F5))
            {
                SaveCheckpoint();
            }
            else if (Input.GetKeyDown(KeyCode.F6))
            {
                LoadCheckpoint();
            }
        }
    }
}
