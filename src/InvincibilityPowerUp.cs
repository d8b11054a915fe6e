/*
 * Bouncing invincibility pickup: collecting it turns on the player's invincibility, then destroys
 * the pickup.
 */
using UnityEngine;
using DG.Tweening;

public class InvincibilityPowerUp : PowerUp {		
	void Start () {

        base.Start();
        powerUpType = PowerUpType.Invincibility;
        Bounce();
	}

    void OnDestroy() {
        // Kills tweens still targeting this transform.
        transform.DOKill();
    }

    public override void Collect() {
        base.Collect();

        PixelPlayerController.instance.EnableInvincibility();

        Destroy(this.gameObject);
    }
}
