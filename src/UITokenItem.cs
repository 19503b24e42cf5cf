/*
 * Holds a token label and a selection marker for other code to set.
 */
using UnityEngine.UI;
using UnityEngine;

public class UITokenItem : MonoBehaviour
{

    public Text TokenText;
    public GameObject Selection;
   


    
}
