/*
 * After the effect starts, plays a particle system when this object crosses the height of the
 * pet's pivot. The played event records the start position and pivot height, then starts a
 * coroutine that checks frame by frame for a crossing. The subscription follows OnEnable and
 * OnDisable.
 */
using System.Collections;
using UnityEngine;

public class PlayParticleByGround : MonoBehaviour
{
    [SerializeField]
    private BaseBattleEffect battleEffect;

    [SerializeField]
    private ParticleSystem particleForPlay;

    private Vector3 previousPosition;
    private float heightForPlay;

    void OnEnable()
    {
        if(battleEffect != null)
            battleEffect.effectWasPlayedEvent += MainEffectWasPlayed;
    }

    void MainEffectWasPlayed()
    {
        gameObject.SetActive(true);
        particleForPlay.gameObject.SetActive(false);
        StopAllCoroutines();

        previousPosition = transform.position;
        heightForPlay = battleEffect.parentPet.GetCustobjectPosition(CastPosition.Pivot).position.y;
        StartCoroutine("UpdateCheckHeight");
    }

    IEnumerator UpdateCheckHeight()
    {
        // The first comparison happens one frame after the played event.
        yield return null;

        // Loops while both the current and the previous position are on the same side of the
        // height. Landing exactly on the height also ends the loop. For example, with height 0, y
        // going from 0.5 to -0.1 ends it.
        while ((transform.position.y < heightForPlay && previousPosition.y < heightForPlay) ||
            (transform.position.y > heightForPlay && previousPosition.y > heightForPlay))
        {
            previousPosition = transform.position;
            yield return null;
        }

        particleForPlay.gameObject.SetActive(true);
        particleForPlay.Play();
    }

    void OnDisable()
    {
        StopAllCoroutines();

        if (battleEffect != null)
            battleEffect.effectWasPlayedEvent -= MainEffectWasPlayed;
    }
}
