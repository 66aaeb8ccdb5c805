/*
 * Extends Unity's ScrollRect so scrollbars appear only when the content is larger than the
 * viewport. Awake caches the viewport rect and the content's GridLayoutGroup, Start gives the
 * content a minimum size and calls Refresh, and Refresh starts a coroutine. For each enabled axis,
 * the coroutine compares the two sizes, then switches the scrollbar and the grid's child
 * alignment.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PowerScrollRect : ScrollRect{
	RectTransform localRect; 
	GridLayoutGroup grid;

	bool allignLeft = true;

	protected override void	Awake()
	{
		base.Awake();
		localRect = (RectTransform)transform;
		grid = content.GetComponent<GridLayoutGroup>();
	}

	protected override void Start(){
		base.Start();

		if(allignLeft){
			var l = content.GetComponent<LayoutElement>();
			if(l==null){
				l=content.gameObject.AddComponent<LayoutElement>();
			}			
			// The minimum size is 96% of the viewport, so a 500 by 300 viewport gives content at
			// least 480 by 288.
			l.minWidth = localRect.rect.width*0.96f;
			l.minHeight = localRect.rect.height*0.96f; 
		}

        Refresh();
    }

    public void Refresh()
    {
        StartCoroutine(IRefresh());
    }

	IEnumerator IRefresh(){
		// Reads the sizes two frames later, after layout has had time to update them.
		yield return null;
		yield return null;
		if(horizontal){
			if(localRect.rect.width < content.rect.width){
				if(horizontalScrollbar)horizontalScrollbar.gameObject.SetActive(true);
				if(grid != null)grid.childAlignment=TextAnchor.MiddleLeft;
				// Places the content half its own width to the right of the local origin.
				content.localPosition = new Vector3(content.rect.width/2,0,0);
			}
			else{
				if(horizontalScrollbar)horizontalScrollbar.gameObject.SetActive(false);
				if(grid)grid.childAlignment=TextAnchor.MiddleCenter;
			}
		}

		if(vertical){
			if(localRect.rect.height < content.rect.height){
				if(verticalScrollbar)verticalScrollbar.gameObject.SetActive(true);
				if(grid)grid.childAlignment=TextAnchor.UpperCenter;
			}
			else{
				if(verticalScrollbar)verticalScrollbar.gameObject.SetActive(false);
				if(grid)grid.childAlignment=TextAnchor.MiddleCenter;
			}
		}
	}
}
