/*
 * Pages through pooled UI items by sliding the item at Index between x = 0 and x = width, which is
 * minus the rect's width. Awake fills the pool from a prefab, and Init sizes it to the number of
 * items shown. ShowNext, ShowPrev and pointer drags move the item. While no drag or scripted move
 * runs, Update pushes a half-moved item to the nearer end.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class DeepGrid : MonoBehaviour
{

    public List<RectTransform> children;
    public List<RectTransform> activeChildren;

    public GameObject InstaceToInstatiate;

    public float width;
    public float autoMoveSpeed;
    public float autoMoveSpeedKoef = 0.07f;
    public int _index;
    public int count = 10;

    private int nextIndex;

    public bool UseDrag = true;

    public bool dragInProcess;

    private float deltamove;

    /// <summary>
    /// Setting Index clamps it to 0 through activeChildren.Count - 1, using 0 for an empty list. It
    /// then calls OnSelected on the selected item's IDeepGridItem if present, even when the value
    /// is unchanged.
    /// </summary>
    public int Index
    {
        get { return _index; }
        set
        {
            if (value < 0 || activeChildren.Count == 0)
            {
                _index = 0;
            }
            else if (value > activeChildren.Count - 1)
            {
                _index = activeChildren.Count - 1;
            }
            else
            {
                _index = value;
            }

            if (activeChildren.Count > _index)
            {
                IDeepGridItem dg_item = activeChildren[_index].gameObject.GetComponent<IDeepGridItem>();
                if (dg_item != null)
                {
                    dg_item.OnSelected();
                }
            }
        }
    }

    void Awake()
    {
        children = new List<RectTransform>();
        activeChildren = new List<RectTransform>();
        for (int childIndex = 0; childIndex < count; childIndex++)
        {
            InitNewObject(ref children);
        }
        Index = 0;
    }

    void Start()
    {
        // For a rect 800 wide, width is -800 and, with the default factor of 0.07, autoMoveSpeed
        // is -56 per frame.
        width = GetComponent<RectTransform>().rect.size.x * -1;
        autoMoveSpeed = width * autoMoveSpeedKoef;
    }

    void OnDisable()
    {
        // The move's coroutine ends with the object, so no move is running any more.
        nextIndex = 0;
    }

    GameObject InitNewObject(ref List<RectTransform> listToHold)
    {
        if (InstaceToInstatiate == null)
        {
            Debug.LogError("do not have InstaceToInstatiate");
            gameObject.SetActive(false);
            return null;
        }
        GameObject newObject = Instantiate(InstaceToInstatiate);
        newObject.transform.SetParent(transform, false);
        // Each new item becomes the first sibling, so it draws behind the items created before it.
        newObject.transform.SetAsFirstSibling();
        listToHold.Add(newObject.GetComponent<RectTransform>());
        return newObject;
    }

    public void Init(int countOfObjectsNeededToShow)
    {
        // Index is set before activeChildren is rebuilt, so the clamp and OnSelected use the
        // previous list.
        Index = 0;

        foreach (RectTransform child in children)
        {
            child.localPosition = Vector3.zero;
            child.gameObject.SetActive(true);
        }

        if (countOfObjectsNeededToShow > children.Count)
        {
            for (int childIndex = children.Count; childIndex < countOfObjectsNeededToShow; childIndex++)
            {
                InitNewObject(ref children);
            }
        }
        else
        {
            for (int childIndex = countOfObjectsNeededToShow; childIndex < children.Count; childIndex++)
            {
                children[childIndex].gameObject.SetActive(false);
            }
        }

        //update activeItems
        activeChildren.Clear();
        // Only items active in the hierarchy are listed, so the list comes out empty if this
        // grid's own object is inactive.
        foreach (RectTransform child in children)
        {
            if (child.gameObject.activeInHierarchy)
                activeChildren.Add(child);
        }
    }

    public void ShowNext()
    {
        // Nothing happens on the last item, or on the second-to-last while a forward move is still
        // running.
        if (Index == activeChildren.Count - 1 || (nextIndex > 0 && Index == activeChildren.Count - 2))
            return;
        StopMove();
        nextIndex = 1;
        StartCoroutine("MoveItemByCode");
    }

    public void ShowPrev()
    {
        if (Index == 0)
            return;
        StopMove();
        nextIndex = -1;
        StartCoroutine("MoveItemByCode");
    }

    /// <summary>
    /// Cuts a running move short. A forward move snaps its item to width and advances Index, unless
    /// Index is second-to-last. A backward move snaps its item back to 0.
    /// </summary>
    private void StopMove()
    {
        StopCoroutine("MoveItemByCode");
        if (nextIndex > 0)
        {
            if (Index == activeChildren.Count - 2)
                return;
            activeChildren[Index].localPosition = new Vector2(width, activeChildren[Index].localPosition.y);
            Index++;
        }
        else
        if (nextIndex < 0)
        {
            activeChildren[Index].localPosition = new Vector2(0.0f, activeChildren[Index].localPosition.y);
        }
    }
    private IEnumerator MoveItemByCode()
    {
        if (nextIndex < 0)
        {
            // A backward move steps Index back first, so it slides the previous item toward 0. A
            // forward move steps Index only when it is done.
            Index--;
        }
        dragInProcess = true;

        // The move takes (int)(1 / autoMoveSpeedKoef) frames of autoMoveSpeed each: with 0.07 that
        // is 14 frames covering 0.98 of width.
        var times = 1.0f/autoMoveSpeedKoef;
        for (var i = 0; i < (int) times; i++)
        {
            activeChildren[Index].localPosition = new Vector2(activeChildren[Index].localPosition.x + autoMoveSpeed * nextIndex, activeChildren[Index].localPosition.y);
            yield return null;
        }
        dragInProcess = false;
        if (nextIndex > 0)
        {
            Index ++;
        }
        nextIndex = 0;
    }

    public void OnBeginDrag(BaseEventData data)
    {
        dragInProcess = true;
    }

    public void OnEndDrag(BaseEventData data)
    {
        dragInProcess = false;
    }

    public void OnDrag(BaseEventData data)
    {
        if (!UseDrag)
            return;
        PointerEventData pd = data as PointerEventData;
        if (pd == null)
            return;

        // Since width is negative, this limits the pointer's horizontal delta to one rect width
        // either way.
        deltamove = Mathf.Clamp(pd.delta.x, width, -width);
        // Overshooting width snaps the item fully off and selects the next item. Overshooting 0
        // snaps it home and selects the previous one. Otherwise the item follows the pointer.
        if (activeChildren[Index].localPosition.x + deltamove < width && Index < activeChildren.Count)
        {
            activeChildren[Index].localPosition = new Vector3(width, 0f,0f);
            Index++;
        }
        else
        if (activeChildren[Index].localPosition.x + deltamove > 0f )
        {
            activeChildren[Index].localPosition = Vector3.zero;
            Index--;
        }
        else
        if (activeChildren[Index].localPosition.x + deltamove >= width)
        {
            if (activeChildren[Index].localPosition.x <= 0.0f)
            {
                activeChildren[Index].localPosition = new Vector2(activeChildren[Index].localPosition.x + deltamove, activeChildren[Index].localPosition.y);
            }
        }

        if (Index == activeChildren.Count-1)
        {
            if (activeChildren[Index].localPosition.x < 0.0f)
            {
                // On the last item the drag is damped by ostanovocniy, the fraction already slid.
                // At x = 0.5 * width it becomes 1.5, so after following a delta the item moves
                // back by 1.5 of it, a net -0.5. At 0.2 or below it stays as is, so 0.1 nets 0.9.
                float ostanovocniy = activeChildren[Index].localPosition.x / width;
                if (ostanovocniy > 0.2f)
                    ostanovocniy += 1f;

                activeChildren[Index].localPosition = new Vector2(activeChildren[Index].localPosition.x - deltamove * ostanovocniy, activeChildren[Index].localPosition.y);
            }
        }
    }

    public void Update()
    {
        if (dragInProcess || activeChildren.Count == 0)
            return;

        // Only an item strictly between width and 0 moves: past width / 2 it steps toward width,
        // otherwise toward 0. Crossing either end snaps it there and shifts Index by one.
        if (activeChildren[Index].localPosition.x > width)
        {
            if (activeChildren[Index].localPosition.x < 0.0f)
            {
                if (activeChildren[Index].localPosition.x < width /2)
                {
                    //slow down to left
                    activeChildren[Index].localPosition = new Vector2(activeChildren[Index].localPosition.x + autoMoveSpeed, activeChildren[Index].localPosition.y);
                }
                else
                {
                    //slow down to right
                    activeChildren[Index].localPosition = new Vector2(activeChildren[Index].localPosition.x - autoMoveSpeed, activeChildren[Index].localPosition.y);
                }

                if (activeChildren[Index].localPosition.x > 0)
                {
                    activeChildren[Index].localPosition = Vector3.zero;
                    Index--;
                }

                if (activeChildren[Index].localPosition.x < width)
                {
                    activeChildren[Index].localPosition = new Vector3(width, 0, 0);
                    Index++;
                }
            }
        }
    }
}
