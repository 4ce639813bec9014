/*
 * Places a close control at the top-right of the main camera view; releasing it destroys the
 * GetCard it finds and, in the match-3 scene before the quest tutorial is done, has RewardsPF show
 * its tap prompt.
 */
using UnityEngine;

public class BackupCloseButton : MonoBehaviour {

    // Use this for initialization
    void Start()
    {
    }

    public void Init()
    {
        // Viewport (1,1) is the top-right corner, converted 10 units from the camera; the point is
        // then moved half a unit inward on both axes and set to z 0.
        Vector3 position = Camera.main.ViewportToWorldPoint(new Vector3(1f, 1f, 10));
        position.x -= 0.5f;
        position.y -= 0.5f;
        transform.position = new Vector3(position.x, position.y, 0f);
    }
    void OnMouseUp()
    {
        Debug.Log("CLOSING");
        GetCard card = FindObjectOfType(typeof(GetCard)) as GetCard;
        if (card != null)
        {
            Destroy(card.gameObject);
            if (!ServerData.Instance.my_player.questTutDone && Application.loadedLevelName == Values.scenes[Values.scn_match3])
            {
                RewardsPF r = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
                if (r != null)
                {
                    r.ShowTapOnMyCard();
                }
            }
        }
    }
}
