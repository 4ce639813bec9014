/*
 * Loops an object from its start position to an offset target and snaps it back on arrival;
 * objects whose name contains "title" set up in Start, and others wait for init.
 */
using UnityEngine;

public class ArrowMover : MonoBehaviour
{
    Vector3 startPos;
    Vector3 moveTo;
    bool runOnce = false;

    public bool isLeft = false;
    public float speed = 0.2f;
    public float xOffset = 0.5f;

    void Start()
    {
        if (name.Contains("title")) {
            init();
        }        
	}

    public void init()
    {
        if (!runOnce)
        {
            // Scaled only once, by the first call's frame time, so each frame afterwards moves by
            // the same fixed step.
            speed = speed * Time.deltaTime;
            startPos = this.transform.position;

            if (name.Contains("Left"))
            {
                moveTo = Util.CopyVec(startPos, -xOffset);
                isLeft = true;
            }
            else
            {
                moveTo = Util.CopyVec(startPos, xOffset);
            }
            runOnce = true;
        }
        else transform.position = startPos;
    }

    void Update()
    {
        this.transform.position = Vector3.MoveTowards(this.transform.position, moveTo, speed);
        // MoveTowards returns the target exactly once it is within one step, so this equality ends
        // each loop.
        if (transform.position == moveTo)
        {
            this.transform.position = startPos;
        }
    }
}
