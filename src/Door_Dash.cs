/*
 * Lets a two-leaf hinged door swing while a player inside its trigger dashes. Players on the
 * matching layer are tracked through trigger enter and exit. Any tracked controller with dashed
 * set drops both hinge springs to zero. The springs return to 100 once openTimeDuration has run
 * out.
 */
using Online.Shared.Game;
using System.Collections.Generic;
using UnityEngine;

public class Door_Dash : MonoBehaviour
{
    [SerializeField] private HingeJoint[] joints = new HingeJoint[2];
    [SerializeField] private LayerMask layer;

    List<Player_Movement> controllers = new List<Player_Movement>();

    [SerializeField] private float openTimeDuration = 0.5f;
    private float timerDoor = 0;


    void Start()
    {
        // Unassigned joints are looked up on the children named Anchor_Left and Anchor_Right.
        if (!joints[0])
        {
            transform.Find("Anchor_Left").TryGetComponent<HingeJoint>(out joints[0]);
        }
        if (!joints[1])
        {
            transform.Find("Anchor_Right").TryGetComponent<HingeJoint>(out joints[1]);
        }
        // The door starts stiff at 100, with no dash sound.
        ChangeSpring(100, false);
    }

    void Update()
    {
        foreach(Player_Movement controller in  controllers)
        {
            if (controller.dashed)
            {
                // Each frame that a tracked controller is dashing restarts the full countdown, so
                // the door stays loose while dashes continue.
                timerDoor = openTimeDuration;
                ChangeSpring(0);
            }
        }
        if (timerDoor > 0)
        {
            timerDoor -= Time.deltaTime;
            // The spring is restored only on the frame the countdown crosses zero. With 0.5 s at
            // 60 fps, that is about 30 frames after the last dash.
            if (timerDoor <= 0)
            {
                ChangeSpring(100);
            }
        }
    }

    void ChangeSpring(float power, bool dashSound = true)
    {
        JointSpring spring = new JointSpring();
        spring.spring = power;
        // Springs change only when both joints exist; the sound still plays either way.
        if(joints[0] && joints[1])
        {
            joints[0].spring = spring;
            joints[1].spring = spring;
        }
        if (dashSound)
            AudioManager.instance?.PlaySound("DoorDash", gameObject);
    }

    private void OnTriggerEnter(Collider other)
    {
        // The mask must equal exactly the single bit of the object's layer, so a mask naming
        // several layers never matches.
        if(((1 << other.gameObject.layer) == layer))
        {
            // ouvre la porte
            AudioManager.instance?.PlaySound("DoorOpening", gameObject);

            Player_Movement co;
            other.TryGetComponent<Player_Movement>(out co);
            if (co != null)
            {
                controllers.Add(co);
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (((1 << other.gameObject.layer) == layer))
        {
            Player_Movement co;
            other.TryGetComponent<Player_Movement>(out co);
            if (co != null)
            {
                // Removing a controller that was never added leaves the list unchanged.
                controllers.Remove(co);
            }
        }
    }
}
