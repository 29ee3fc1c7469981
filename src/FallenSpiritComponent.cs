/*
 * Turns a fallen spirit into a one-time pickup. When the player's collider enters its trigger, a
 * coroutine ramps the sprite material's _MixFactor from 0 to 1 over 1.5 s. It then plays the ghost
 * death sound and reports the spirit to PlayerManager, and finally ramps the factor back to 0 over
 * 0.75 s.
 */
using JALVONEX.Events;
using System.Collections;
using UnityEngine;

public class FallenSpiritComponent : MonoBehaviour
{
    public Color SpiritColor;
    public Color SpiritMidColor;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (!collision.gameObject.CompareTag("Player"))
        {
            return;
        }

        StartCoroutine(C_DeathSequence());
        // The collider is disabled right after the sequence starts, so later contacts cannot start
        // a second sequence.
        GetComponent<Collider2D>().enabled = false;
    }

    private IEnumerator C_DeathSequence()
    {
        // Transition to MixFactor 1
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            int mixFactorParamID = Shader.PropertyToID("_MixFactor");

            float totalTime = 1.5f;
            float time = 0f;

            while (time < totalTime)
            {
                time += Time.deltaTime;
                // On the last frame the time can pass totalTime, so the factor can end slightly
                // above 1. For example, 1.51 / 1.5 gives about 1.007.
                float factor = (time / totalTime);

                spriteRenderer.material.SetFloat(mixFactorParamID, factor);
                yield return new WaitForEndOfFrame();
            }

            EventManager.Get().FireEvent(new PlaySoundEvent(SoundEvents.FX_GhostDeath, gameObject));
            // The spirit is collected only after the first ramp has finished, not at the moment of
            // contact.
            PlayerManager.Get().CollectFallenSpirit(this);
        }

        // Fade out
        {
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            int mixFactorParamID = Shader.PropertyToID("_MixFactor");

            float totalTime = 0.75f;
            float time = 0f;

            while (time < totalTime)
            {
                time += Time.deltaTime;
                float factor = (time / totalTime);

                spriteRenderer.material.SetFloat(mixFactorParamID, 1f - factor);
                yield return new WaitForEndOfFrame();
            }
        }
    }
}
