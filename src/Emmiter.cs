/*
 * A collectible emitter. Awake fixes the inherited EmmiterBase parameters and enables it. Update
 * counts down a pickup cooldown, and once that reaches zero, a Player-tagged collider entering the
 * trigger adds to the player's emitter count, plays the pickup sound and calls Death.
 */
using UnityEngine;

public class Emmiter : EmmiterBase
{
   #region ---=== VARS ===---
   /// <summary>
   /// Seconds before pickup is allowed. It keeps counting below zero without limit.
   /// </summary>
   [SerializeField] private float pickUpCD = 1;
   #endregion ---=== VARS ===---

   #region ---=== OVERRIDE ===---
   protected override void Awake()
   {
      base.Awake();
      pointsCount = 5;
      pointSize = 0.015f;
      lifetime = 3;
      range = 0;
      radius = 1;
      depthError = 0.05f;
      precisionError = 0.05f;

      colors[0] = 1;
      Enable();
   }

   protected override void Update()
   {
      base.Update();

      // Counted only while gameState is Playing, so time spent in any other state does not shorten
      // the cooldown.
      if (Stats.instance.gameState == GameStates.Playing) pickUpCD -= Time.deltaTime;
   }

   protected override void FixedUpdate()
   {
      base.FixedUpdate();
      isActive = true;
   }
   #endregion ---=== OVERRIDE ===---

   protected void OnTriggerEnter(Collider other)
   {
      if (other.tag == "Player" && pickUpCD <= 0)
      {
         Player.instance.emmiters++;
         var sound = global.GetSound("Entity/Sounds/EmmiterPickUp");
         SoundManager.PlaySound(sound, transform.position, 0.6f, 0.8f);
         Death();
      }
   }
}
