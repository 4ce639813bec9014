/*
 * Represents one match-3 tile at column i, row j; the t_ constants name six values for type.
 * UpdatePositionTo records a new row and a target height taken from Match3Mode's grid origin and
 * cell height. Update then eases the tile toward that height each frame, with a speed that grows
 * until the tile arrives. Shake jitters the tile up and down while Match3Mode.canShake holds.
 * pushToFront and pushToNormal switch the sorting layer and scale for highlighting.
 */
using UnityEngine;
using System.Collections;

public class ItemScript : MonoBehaviour {
    public const int t_cat = 0;
    public const int t_cross = 1;
    public const int t_dog = 2;
    public const int t_eye = 3;
    public const int t_scroll = 4;
    public const int t_statue = 5;

    public int i;
    public int j;
    public bool removeVert;
    public bool removeHoriz;
    public bool dropping;
    public int type;
    private Vector3 newPosition;
    private float dropSpeed;
    private float normalSize = 0.9f;
    private float highlightSize = 1.15f;
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
        if (dropping)
        {
            if (transform.position != newPosition)
            {
                // The Lerp factor grows by 2 each frame: at 60 fps it starts near 0.017, then
                // 0.05, so the drop speeds up; once dropSpeed times deltaTime reaches 1, Lerp
                // lands exactly on newPosition and the equality check ends the drop.
                transform.position = Vector3.Lerp(transform.position, newPosition, dropSpeed * Time.deltaTime);
                dropSpeed += 2f;
            }
            else
            {
                dropping = false;
            }
        }
	}

    void OnTriggerEnter2D(Collider2D collider)
    {
        
    }

    public void enableEmission()
    {
        ParticleSystem s = GetComponentInChildren<ParticleSystem>();
        s.enableEmission = true;
    }

    public void UpdatePositionTo(int j)
    {
        dropSpeed = 1f;
        dropping = true;
        this.j = j;
        name = "tile" + i + "," + j; // named after its cell: column i, row j
        // Rows grow downward: row 2 with a cell height of 1.1 sits 2.2 below startPosVec.y, while
        // x and z keep their current values.
        float newPosY = Match3Mode.startPosVec.y - Match3Mode.cellHeight * j;
        newPosition = transform.position;
        newPosition.y = newPosY;
    }

    public IEnumerator Shake()
    {
        Vector3 originPos = gameObject.transform.position;

        float speed;
        float offSet = 0.02f;

        Vector3 newPosUp = new Vector3(originPos.x, originPos.y + offSet, originPos.z);
        Vector3 newPosDown = new Vector3(originPos.x, originPos.y - offSet, originPos.z);

        // canShake is checked only after a full up-and-down swing, so a stop waits for that swing
        // to finish before the tile returns to its start.
        while (Match3Mode.canShake)
        {
            speed = Random.Range(0.3f, 1f);
            while (gameObject != null && transform.position.y != newPosUp.y)
            {
                transform.position = Vector3.MoveTowards(transform.position, newPosUp, speed * Time.deltaTime);
                if (gameObject.transform != null)
                    yield return null;
                else
                    break;
            }
            speed = Random.Range(0.3f, 1f);
            while (gameObject != null && transform.position.y != newPosDown.y)
            {
                transform.position = Vector3.MoveTowards(transform.position, newPosDown, speed * Time.deltaTime);
                if (gameObject.transform != null)
                    yield return null;
                else
                    break;
            }
        }

        gameObject.transform.position = originPos;
    }

    public void pushToFront()
    {
        GetComponent<Renderer>().sortingLayerName = Util.sortingLayer3;
        transform.localScale = Util.AssignVec(transform.localScale, highlightSize, highlightSize);
    }

    public void pushToNormal()
    {
        GetComponent<Renderer>().sortingLayerName = Util.sortingLayer2;
        transform.localScale = Util.AssignVec(transform.localScale, normalSize, normalSize);
    }
}
