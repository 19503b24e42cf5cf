using UnityEngine;

/// <summary>
/// Marks a UI object as a panel and holds a part to hide while a panel shows.
/// </summary>
public class UIObject : MonoBehaviour
{
    public bool IsPanel;

    public GameObject PartToBeDisabledOnPanelShown;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {

    }
}
