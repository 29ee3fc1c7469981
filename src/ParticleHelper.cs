using UnityEngine;

/// <summary>
/// Pulls particles toward a point so they arrive about as their lifetime ends.
/// </summary>
public class ParticleHelper
{
    // Hard-code this for now since we probably won't have this many
    private const int MAX_PARTICLE_COUNT = 100;

    // PRIVATE
    // INSTANCE
    private ParticleSystem.Particle[] m_ParticleCache = new ParticleSystem.Particle[MAX_PARTICLE_COUNT];
    //------

    /// <summary>
    /// Moves each particle closer to a point before reaching its death-ish (1f =~ 60 updates because of fixedDeltaTime).
    /// Note that this will only work in very specific situations (particle death within only one Vector3 thing)
    /// </summary>
    public void DoAttractionStep(ParticleSystem particleSystem, Vector3 targetPosition)
    {
        // At most MAX_PARTICLE_COUNT particles are read, and any beyond that are left unmoved.
        int numParticles = particleSystem.GetParticles(m_ParticleCache);
        if(numParticles == 0)
        {
            return;
        }

        for (int i = 0; i < numParticles; ++i)
        {
            // This moves the particle by gap / remainingLifetime per fixed step, so the gap closes
            // as lifetime runs out. With less than one step left the whole gap is closed.
            m_ParticleCache[i].position += (targetPosition - m_ParticleCache[i].position) * Mathf.Min(1f, Time.fixedDeltaTime / m_ParticleCache[i].remainingLifetime);
        }
        particleSystem.SetParticles(m_ParticleCache, numParticles);
    }
}
