/*
 * Shows a particle object while invincibility lasts. When it ends, it emits one burst and either
 * plays the end sound and hides the object after burstLifetime seconds, or hides it at once when
 * immediate.
 */
using UnityEngine;

public class InvincibilityParticleBurstController : MonoBehaviour
{
    public ParticleSystem particleSystem;
    public int burstCount;
    public float burstLifetime;

    private float burstStartTime;

    public void BeginInvincibility()
    {
        gameObject.SetActive(true);
        // Update stays off until a delayed end, so the timer runs only then.
        enabled = false;
    }

    public void EndInvincibility(bool immediate = false)
    {
        particleSystem.Emit(burstCount);
        burstStartTime = Time.time;
        if (!immediate)
        {
            enabled = true;
            SoundManager.PlayOneShot(SoundManager.instance.endInvincibilitySFX);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
	
	// Update is called once per frame
	void Update ()
	{
	    if (Time.time > burstStartTime + burstLifetime)
	    {
            enabled = false;
            gameObject.SetActive(false);
	    }
	}
}
