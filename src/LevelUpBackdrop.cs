/*
 * Clicking the backdrop closes the CardSpread window when its canDestroy flag allows it, then
 * tells RewardsPF, if one exists, to prepare its window drop.
 */
using UnityEngine;

public class LevelUpBackdrop : MonoBehaviour {
    void OnMouseDown()
    {
        CardSpread spread = FindObjectOfType(typeof(CardSpread)) as CardSpread;
        if (spread.canDestroy)
        {
            spread.DestroyWindow();
            RewardsPF rewardPF = FindObjectOfType(typeof(RewardsPF)) as RewardsPF;
            if (rewardPF)
            {
                rewardPF.PrepareToDropWindow();
            }
        }
    }
}
