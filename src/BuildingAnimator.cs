/*
 * Drives a building's Animator from the AnimationType enum and tracks which animator state is
 * active, so that a building being repositioned is moved onto a dynamic layer and put back
 * afterwards. Awake turns each enum name into an Animator hash. PlayAnimation sets the matching
 * bool parameter and can queue a callback keyed by that hash. StartState and EndState are called
 * with state short-name hashes; they update the current and previous hashes, count moving
 * buildings in a static counter shared by every instance, and fire queued callbacks. Layers are
 * saved per transform when movement starts and written back once the shared counter reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

[ExecuteInEditMode]
public class BuildingAnimator : MonoBehaviour, IAnimatorStateInfo {

    #region animation

    /// <summary>
    /// Each name is used as an Animator bool parameter and, once hashed, is matched against state
    /// short-name hashes in StartState and EndState. A member's numeric value indexes
    /// animationNames and animationHashNames.
    /// </summary>
    public enum AnimationType {
        RepositionDown,
        RepositionUp,
        Selected,
        BaseState
    }
    #endregion

    [SerializeField]
    private Animator animator;

    /// <summary>
    /// Callbacks waiting for a state to end, keyed by that state's hash. EndState removes a list
    /// before invoking it, so each callback runs once.
    /// </summary>
    private Dictionary<int, List<Action>> callbackQueue;

    /// <summary>
    /// Number of buildings, across all instances, that are in a RepositionUp or RepositionDown
    /// state. StartState increments it and EndState decrements it.
    /// </summary>
    public static int movingBuildingsCounter;

    /// <summary>
    /// The layer each transform had before SetDynamicLayers changed it; RestoreLayers reads it
    /// back.
    /// </summary>
    private Dictionary<Transform, int> layers;

    private string[] animationNames;
    private int[] animationHashNames;

    [SerializeField]
    private string dynamicLayerName = "Dynamic";

    [SerializeField]
    private string layerToSkipName = "Ground"; // ground layer will not be set to dynamic

    private int dynamicLayer;
    private int layerToSkip;

    #region IAnimatorStateInfo

    public int currentAnimationHash {
        get;
        private set;
    }

    public int previousAnimationHash {
        get;
        private set;
    }

    #endregion

    void Awake() {
        callbackQueue = new Dictionary<int, List<Action>>();
        layers = new Dictionary<Transform, int>();
        animationNames = Enum.GetNames(typeof(AnimationType));
        animationHashNames = new int[animationNames.Length];
        // Each hash is stored at the same index as its name, so animationHashNames[(int)type] is
        // the hash of type's name.
        for (int i = 0; i < animationNames.Length; i++) {
            animationHashNames[i] = Animator.StringToHash(animationNames[i]);
        }
        // LayerMask.NameToLayer returns -1 for an unknown name. With layerToSkip at -1, no
        // transform is skipped.
        dynamicLayer = LayerMask.NameToLayer(dynamicLayerName);
        layerToSkip = LayerMask.NameToLayer(layerToSkipName);
    }

    #region public methods

    public void PlayAnimation(AnimationType type) {
        int index = (int)type;
        // Returns early when the requested state is already the current one, so the bool is not
        // set again.
        if (currentAnimationHash == animationHashNames[index]) {
            return;
		}
        if (animator == null) {
            Logger.Log(LogMode.Warning, LoggerLogType.Building, new[] { "need add animator to " + gameObject.name });
            return;
        }
        animator.SetBool(animationNames[(int) type], true);
    }

    /// <summary>
    /// The callback runs once, at the next end of that state.
    /// </summary>
    public void PlayAnimation(AnimationType type, Action callback) {
        // The callback is queued even when PlayAnimation returned early because the state was
        // already current or the animator was missing; it then waits for the next end of that
        // state.
        PlayAnimation(type);
        
        int index = (int)type;
        if (!callbackQueue.ContainsKey(animationHashNames[index])) {
            callbackQueue.Add(animationHashNames[index], new List<Action>());
        }
        callbackQueue[animationHashNames[index]].Add(callback);

    }
    #endregion

    #region AnimationStateDependInfo

    public void StartState(int shortNameHash) {
        // Must run on every state entry, because the previous hash decides whether the layers are
        // switched.
        previousAnimationHash = currentAnimationHash;
        currentAnimationHash = shortNameHash;
        // Layers are switched to dynamic only when moving straight from BaseState into a
        // reposition state. Going from RepositionUp to RepositionDown keeps the layers already
        // saved, but the counter below still rises for every reposition state entered.
        if (previousAnimationHash == animationHashNames[(int) AnimationType.BaseState]) {
            if (currentAnimationHash == animationHashNames[(int) AnimationType.RepositionUp] ||
                currentAnimationHash == animationHashNames[(int) AnimationType.RepositionDown]) {
                SetDynamicLayers();
            }
        }
        if (currentAnimationHash == animationHashNames[(int) AnimationType.RepositionUp] ||
            currentAnimationHash == animationHashNames[(int) AnimationType.RepositionDown]) {
            movingBuildingsCounter++;
        }
    }



    public void EndState(int shortNameHash) {
        // Example with two buildings moving: the counter is 2. The first to end drops it to 1 and
        // waits in WaitForRestoreLayer. The second drops it to 0, refreshes the static shadow
        // cameras and restores its layers at once. The first then restores on the next frame that
        // sees 0.
        if (shortNameHash == animationHashNames[(int) AnimationType.RepositionUp] ||
            shortNameHash == animationHashNames[(int) AnimationType.RepositionDown]) {
            movingBuildingsCounter--;
            if (movingBuildingsCounter == 0) {
                ShadowMapCamera.Instance.UpdateStaticCameras(1);
                RestoreLayers();
               
            }
            else {
                // One more coroutine is started for every reposition end that leaves the counter
                // above zero.
                StartCoroutine("WaitForRestoreLayer");
            }
        }


        List<Action> actionList;
        if (callbackQueue.TryGetValue(shortNameHash, out actionList)) {
            // The list is removed before the callbacks run, so a callback that queues again for
            // the same state lands in a new list and waits for the following end.
            callbackQueue.Remove(shortNameHash);
            for (int i = 0; i < actionList.Count; i++) {
                actionList[i].Invoke();
            }
        }
    }

    private IEnumerator WaitForRestoreLayer() {
        // Polls once per frame until every building has finished repositioning.
        while (movingBuildingsCounter != 0) {
            yield return null;
        }
        RestoreLayers();
    }

    #endregion

    #region logic

    public void SelectCurrentBuilding() {
        PlayAnimation(AnimationType.Selected);
    }

    public void DeselectCurrentBuilding() {
        animator.SetBool(animationNames[(int) AnimationType.Selected], false);
    }

    public void SetDynamicLayers() {
        SetLayerToTransformChild(transform, dynamicLayer, layerToSkip);
    }

    /// <summary>
    /// Walks the hierarchy depth-first, saving each transform's current layer before changing it
    /// and then recursing into its children. Transforms on layerToSkip are saved but keep their
    /// layer. A second call overwrites the saved layers with whatever layers are current at that
    /// time.
    /// </summary>
    private void SetLayerToTransformChild(Transform _transform, int layer, int layerToSkip) {
        int childCount = _transform.childCount;
        if (!layers.ContainsKey(_transform)) {
            layers.Add(_transform, _transform.gameObject.layer);
        }
        else {
            layers[_transform] = _transform.gameObject.layer;
        }
        if (_transform.gameObject.layer != layerToSkip) {  // skip ground layer
            _transform.gameObject.layer = layer;
        }

        for (var i = 0; i < childCount; i++) {
            Transform child = _transform.GetChild(i);
            SetLayerToTransformChild(child, layer, layerToSkip);
        }
    }

    private void RestoreLayers() {
        SetLayerToTransformChild(transform, layers);
    }

    /// <summary>
    /// Writes the saved layers back depth-first. Transforms with no saved entry, such as children
    /// added after the save, keep their current layer.
    /// </summary>
    private void SetLayerToTransformChild(Transform _transform, Dictionary<Transform, int> layers) {
        int childCount = _transform.childCount;
        int layer;
        if (layers.TryGetValue(_transform, out layer)) {
            _transform.gameObject.layer = layer;
        }
        for (var i = 0; i < childCount; i++) {
            Transform child = _transform.GetChild(i);
            SetLayerToTransformChild(child, layers);
        }
    }

    #endregion

    private void OnDestroy() {
        // Stops a pending WaitForRestoreLayer so it does not keep polling for a destroyed object.
        StopAllCoroutines();
    }
}
