/*
 * Each frame, activates or deactivates the children captured in Awake, depending on whether this
 * object's position lies strictly inside the bounds on the enabled axes.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShowHider : MonoBehaviour
{
	public bool horizontal;
	public bool vertical;
	
	private List<GameObject> children = new List<GameObject>();
	private Transform _tr;	

	public float left = 10;
	public float right = -10;
	public float bottom = -5; 
	public float top = 5;
		
	void Awake () 
	{
		_tr = transform;
		for(int i=0; i<_tr.childCount; i++)
		{
			children.Add(transform.GetChild(i).gameObject);
		}
	}
	
	void Update(){
		if(horizontal)
		{
			SetAllActive(_tr.position.x < left && _tr.position.x > right);	
		}
		if(vertical)
		{
			// When both axes are enabled, this vertical result overrides the horizontal one.
			SetAllActive(_tr.position.y < top && _tr.position.y > bottom);	
		}
	}
		
	private void SetAllActive(bool active)
	{
		foreach(GameObject obj in children)
		{
			if(obj.activeInHierarchy != active)
			{
				obj.SetActive(active);
			}
		}
	}
}
