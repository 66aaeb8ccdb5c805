/*
 * Once Init has run, keeps this object at a fixed local offset from a grid layout's transform,
 * reapplied in every late update.
 */
using UnityEngine.UI;
using UnityEngine;

public class Folower : MonoBehaviour
{
    public GridLayoutGroup folower;
    private Transform _folowerTr;
    [SerializeField]
    private Vector3 offset;
    private Transform _tr;
    private bool readyToFolow;

    void Awake()
    {
        _tr = transform;

        if (folower == null)
        {
            gameObject.SetActive(false);
            return;
        }

        _folowerTr = folower.transform;
    }

    public void Init()
    {
        readyToFolow = true;
        offset = _tr.localPosition - _folowerTr.localPosition;
        // The offset keeps its x difference less one cell width, while y becomes 0 and z becomes
        // -5.
        offset -= new Vector3(folower.cellSize.x, offset.y, offset.z + 5);
    }

    void LateUpdate()
	{
		if(readyToFolow)
        _tr.localPosition = offset + _folowerTr.localPosition;
	}
}
