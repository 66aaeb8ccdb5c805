/*
 * Animates a renderer's shader float between two values along a curve, in a coroutine that runs
 * only while the component is enabled.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class ShaderAnimator : MonoBehaviour    
{  
	[SerializeField]
	Renderer _renderer;
	[SerializeField]
	string paramName;
	[SerializeField]
	float paramValue1;
	[SerializeField]
	float paramValue2;
	[SerializeField] 
	AnimationCurve curve;
	[SerializeField]
	float animTime;
	
	void OnEnable () 
	{
		if(_renderer == null)
		{
			return;
		}
		StartCoroutine("AnimationUpdate");
	}
	
	IEnumerator AnimationUpdate()
	{
		float timer = 0;
		while(true)
		{
			timer += Time.deltaTime;
			// Wraps the timer so the curve repeats: with animTime 2, a timer of 2.5 becomes 0.5
			// and the curve is evaluated at 0.25.
			timer = timer%animTime;
			float value = Mathf.Lerp (paramValue1,paramValue2,  curve.Evaluate(timer/animTime));
			_renderer.material.SetFloat(paramName, value);
			yield return null;
		}
	}
	
	void OnDisable () 
	{
		StopAllCoroutines();
	}
}
