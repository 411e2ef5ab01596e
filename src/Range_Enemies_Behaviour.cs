/*
 * Moves a target back and forth between the first two children of transformsParent at a random
 * speed, but only while Range_Behaviour's move flag is on.
 */
using UnityEngine;

public class Range_Enemies_Behaviour : MonoBehaviour
{
    [SerializeField]
    private GameObject transformsParent;
    [SerializeField]
    private float speedMax;

    private Transform start;
    private Transform end;

    private bool goingToB = true;
    private float timer;
    private float speed;
        
    void Start()
    {
        start = transformsParent.transform.GetChild(0);
        end = transformsParent.transform.GetChild(1);
        // Speed is a lerp fraction per second, so one leg takes 1/speed seconds; e.g. 0.5 gives 2
        // s, and the 0.2 minimum gives at most 5 s.
        speed = Random.Range(0.2f, speedMax);
    }
    void Update()
    {
        if (Range_Behaviour.instance.isMove)
        {

            // Within 0.1 units of an endpoint the direction flips and the fraction restarts at 0;
            // the goingToB check keeps the flip from firing again on the next frame.
            if (Vector3.Distance(transform.position, end.position) <= 0.1f && goingToB)
            {
                goingToB = false;
                timer = 0f;
            }

            if (Vector3.Distance(transform.position, start.position) <= 0.1f && !goingToB)
            {
                goingToB = true;
                timer = 0f;
            }


            if (goingToB)
            {
                // Lerp clamps the fraction at 1, so the target rests on the endpoint until the
                // distance check above catches it.
                transform.position = Vector3.Lerp(start.position, end.position, timer);
                timer += Time.deltaTime * speed;
            }
            else
            {
                transform.position = Vector3.Lerp(end.position, start.position, timer);
                timer += Time.deltaTime * speed;
            }

        }
    }
}
