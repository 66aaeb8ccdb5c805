/*
 * Each late update, while the particle system plays, overwrites every particle's velocity rather
 * than adding to it. The new velocity is a pull toward this object, scaled by a curve over the
 * particle's age and by the x scale, plus a unit swirl around world up. Heights are held at 0.1 or
 * above.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class AngularGravityParticles : MonoBehaviour
{
    [SerializeField]
    private float multiplier;

    [SerializeField]
    private AnimationCurve curve = default(AnimationCurve);

    private ParticleSystem ps;

    private void LateUpdate()
    {
        if (ps == null)
        {
            ps = GetComponent<ParticleSystem>();
        }

        if (!ps.isPlaying)
            return;

        var particles = new ParticleSystem.Particle[ps.particleCount];
        ps.GetParticles(particles);

        for (int i = 0; i < ps.particleCount; i++)
        {
            // Age runs from 0 at birth to 1 at death: a startLifetime of 2 with 1.5 left gives 1 -
            // 0.75 = 0.25 for the curve.
            float acceleration = multiplier * curve.Evaluate(1 - particles[i].lifetime / particles[i].startLifetime) * transform.localScale.x;

            Vector3 direction = Vector3.Normalize(transform.position - particles[i].position);

            Vector3 position = particles[i].position;
            position.y = Mathf.Max(0.1f, position.y);
            particles[i].position = position;

            particles[i].velocity = acceleration * direction + Vector3.Normalize(Vector3.Cross(direction, Vector3.up));
        }

        ps.SetParticles(particles, particles.Length);
    }
}
