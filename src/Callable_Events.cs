/*
 * Runs a UnityEvent list when InvokeEvents is called directly or when a collider enters this
 * object's trigger. An optional tag limits which colliders fire it, and an optional once-only flag
 * limits how often it can run.
 */
using UnityEngine;
using UnityEngine.Events;

public class Callable_Events : MonoBehaviour
{
    [SerializeField] UnityEvent events;
    [SerializeField][Tooltip("Invoke automaticaly if a trigger is detected")] bool activateWithTrigger;
    [SerializeField][Tooltip("if empty then activate on any trigger")] string tagDetectedByTrigger;
    [SerializeField][Tooltip("Only makes the event callable once")] bool onlyDoOnce;
    /// <summary>
    /// Runtime-only latch; it resets with each new instance of the component.
    /// </summary>
    bool activatedOnce = false;

    public void InvokeEvents()
    {
        // With onlyDoOnce set, the first call invokes and latches, and every later call returns
        // without invoking.
        if(onlyDoOnce)
        {
            if(!activatedOnce)
            { 
                events.Invoke();
                activatedOnce = true;
                return;
            }

            return;
        }

        events.Invoke();
    }

    private void OnTriggerEnter(Collider other)
    {
        // A non-empty tag invokes only for colliders with exactly that tag and returns for any
        // other; an empty or null tag invokes for every collider.
        if(!string.IsNullOrEmpty(tagDetectedByTrigger))
        {
            if (other.tag == tagDetectedByTrigger)
            {
                InvokeEvents();
            }

            return;
        }

        if (string.IsNullOrEmpty(tagDetectedByTrigger))
        {
            InvokeEvents();
        }
    }
}
