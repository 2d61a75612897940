/*
 * Chooses the Idle or Walk animation state each frame from movement input and the player's
 * grounded flag. It cross-fades the Animator only when the chosen state differs from the current
 * one, and plays at 1.5x speed while Left Shift is held. ChangeAnimation can also delay a switch
 * through a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayerAnimator : MonoBehaviour
{
    public Animator animatorHand;
    public string currAnimHand = "Idle";

    protected Animator animator;
    [Header("Debug")]
    public EntityAnim currAnim = EntityAnim.Idle;
    public EntityAnim targetAnim = EntityAnim.Idle;
    public bool isTargetAnimChanged;

    public List<EntityAnim> animToIgnorSpeedUp = new List<EntityAnim> { EntityAnim.Act0, EntityAnim.Act1 };

    protected virtual void Awake()
    {
        animator = GetComponent<Animator>();
    }
    protected virtual void Start()
    {
        // The hands camera is known once every Awake has run; its first child holds the Animator.
        animatorHand = PlayerCamera.instance.camHands.transform.GetChild(0).GetComponent<Animator>();
    }

    protected virtual void Update()
    {
        ChangeSpeed();
        // This runs before the game-state check, so the state follows CheckAnimation even outside
        // Playing. During Playing the call below normally picks the same state and does nothing,
        // unless targetAnim was set from outside.
        ChangeAnimation(CheckAnimation(), 0, 0);

        if (StatsMain.instance.gameState != GameStates.Playing) return;

        if (0f < Inputs.WASD.magnitude &&
            Player.instance.Controller.isGrounded)
            ChangeAnimation(EntityAnim.Walk, 0.2f);
        else
            ChangeAnimation(EntityAnim.Idle, 0.2f);
    }
    void ChangeSpeed()
    {
        // Animations listed here keep whatever speed the Animator last had.
        for (int i = 0; i < animToIgnorSpeedUp.Count; i++)
        {
            if (currAnim == animToIgnorSpeedUp[i])
            {
                return;
            }
        }

        if (Input.GetKey(KeyCode.LeftShift))
            animator.speed = 1.5f;
        else
            animator.speed = 1f;
    }

    public virtual void ChangeAnimation(EntityAnim name, float crossFade = 0.2f, float time = 0)
    {
        IEnumerator ChangeAnimationCouratine()
        {
            // Waiting time minus crossFade makes the fade end near time. With time 1 and crossFade
            // 0.2 it starts after 0.8 s.
            yield return new WaitForSeconds(time - crossFade);
            ChangeAnimationCouratineEnd();
        }
        void ChangeAnimationCouratineEnd()
        {
            // The check runs after the wait, so a switch to the same state made in the meantime is
            // not repeated.
            if (currAnim != name)
            {
                currAnim = name;

                // The Animator needs a state named exactly like each EntityAnim value.
                animator.CrossFade(currAnim.ToString(), crossFade);
            }
        }

        if (0f < time)
            StartCoroutine(ChangeAnimationCouratine());
        else
            ChangeAnimationCouratineEnd();
    }

    public EntityAnim CheckAnimation()
    {
        // Other code can set targetAnim with this flag to hold it for one call. Clearing the flag
        // sends the next frame back to the input-based choice.
        if (isTargetAnimChanged)
        {
            isTargetAnimChanged = false;
        }
        else
        {
            targetAnim = EntityAnim.Idle;
            if (Player.instance.Controller.isGrounded &&
                0 < Inputs.WASD.magnitude)
            {
                targetAnim = EntityAnim.Walk;
            }
            else
            {
                targetAnim = EntityAnim.Idle;
            }
        }

        return targetAnim;
    }
}
