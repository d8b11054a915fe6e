/*
 * Bouncing jetpack pickup: collecting it gives the player the jetpack and destroys the pickup; it
 * can also add a jetpack entry to the inventory.
 */
using UnityEngine;
using DG.Tweening;

public class JetPackPowerUp : PowerUp, InventoryItem {
	
	void Start () {

        base.Start();
        powerUpType = PowerUpType.Jetpack;
        Bounce();
        
	}

    void OnDestroy() {
        // Kills tweens still targeting this transform.
        transform.DOKill();
    }

    public override void Collect() {
        base.Collect();

        PixelPlayerController.instance.GetJetpack();

        Destroy(this.gameObject);
    }


    public void AddItemToInventory() {
        GameplayController.instance.inventoryManager.AddToInventory(InventoryData.Type.Jetpack);
    }
}
