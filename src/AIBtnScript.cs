using UnityEngine;

public class AIBtnScript : MonoBehaviour
{

    public BattleMode b;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Needs a collider on this object; b must be assigned.
    /// </summary>
    void OnMouseUp()
    {
        b.handleAIButton();
    }
}
