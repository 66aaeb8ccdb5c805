/*
 * Plays a construction effect. DoConstruct fires StartConstruction on the walls and hammer
 * animators and starts the particle effect. FinishConstruct fires StartDeconstructing, stops the
 * particles and destroys the whole object TIME_TO_SELFDESTROY seconds later.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Construction : MonoBehaviour {
    private const string StartConstruction = "StartConstruction";
    private const string StartDeconstructing = "StartDeconstructing";
    private const string ContinueConstruction = "ContinueConstruction";
    private const int TIME_TO_SELFDESTROY = 1;  //seconds
    [SerializeField]
    private Animator walls;
    [SerializeField]
    private Animator hummer;
    [SerializeField]
    private ParticleSystem efect;


    public void DoConstruct() {
        walls.SetTrigger(StartConstruction);
        hummer.SetTrigger(StartConstruction);
        efect.Play();
    }

    public void FinishConstruct() {
        walls.SetTrigger(StartDeconstructing);
        hummer.SetTrigger(StartDeconstructing);
        efect.Stop();
        // Destroy runs one second after the triggers fire, so the deconstruct animations play for
        // that long before the object is removed.
        StartCoroutine(SelfDestroy());
    }

    private IEnumerator SelfDestroy() {
        yield return new WaitForSeconds(TIME_TO_SELFDESTROY);
        Destroy(gameObject);
    }

    public void ContinueConstruct() {
       
    }
}
