/*
 * Base for panels that show pets as a grid of PetItem prefabs. Subclasses override SelectPet and
 * BuyPet, which are wired to each item's click events. InitView builds the items on the first call
 * and re-initializes them on later calls. It then centres the grid after the layout has updated.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BasePetScrollPanel : BasePanel
{
    [SerializeField] protected GridLayoutGroup grid;
    protected Transform _gridTr;
    protected string titleStr;
    /// <summary>
    /// Items are added only on the first build.
    /// </summary>
    protected List<PetItem> petItems = new List<PetItem>(); 

    protected override void Awake()
    {
        base.Awake();
        _gridTr = grid.transform;
    }
        
    public virtual void SelectPet(PetItem item)
    {
        
    }
    
    public virtual void BuyPet(PetItem item, bool hideTopPanel)
    {
        
    }

    public void InitView(Dictionary<int, Pet> pets)
    {
        // An empty dictionary leaves the grid as it is.
        if (pets.Count <= 0)
        {
            return;
        }
        
        if (_gridTr.childCount > 0)
        {
            for (int i = _gridTr.childCount - 1; i >= 0; i--)
            {
                var petItem = _gridTr.GetChild(i).GetComponent<PetItem>();
                // Later calls refresh each item from Account.Instance.Pets by its pet ID, not from
                // the dictionary passed in.
                petItem.ReInit(Account.Instance.Pets[petItem.Pet.ID]);
            }
        }
        else
        {
            // The width is one cell per column, with pets divided by constraintCount and rounded
            // half up. For example, 7 pets in 2 rows gives 3.5 + 0.5, so 4 columns.
            grid.GetComponent<RectTransform>().sizeDelta = new Vector2(grid.cellSize.x * (int)((float)pets.Count / (float)grid.constraintCount + 0.5f), grid.cellSize.y);

            foreach (var item in pets.Values)
            {
                var iconPrefab = ResourcesManager.GetUIPrefab("PetItem");
                var petItem = Instantiate(iconPrefab);
                petItem.transform.SetParent(_gridTr, false);
                var i = petItem.GetComponent<PetItem>();
                i.Init(item);
                petItems.Add(i);
                i.Click += SelectPet;
                i.BuyClick += BuyPet;
            }
        }

        StartCoroutine(GridReposition(grid));
    }
    
    public IEnumerator GridReposition(GridLayoutGroup petsGrid)
    {
        // Waits until the end of the frame so sizeDelta holds its new value, then shifts the grid
        // right by half its width.
        yield return new WaitForEndOfFrame();
        petsGrid.transform.localPosition = new Vector3(((RectTransform)petsGrid.transform).sizeDelta.x/2, 0, 0);
    }

}
