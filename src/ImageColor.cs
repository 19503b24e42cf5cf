using UnityEngine;
using UnityEngine.UI;

// Lets an Animation drive the colour of the Image beside it.
[RequireComponent(typeof(Image))]
public class ImageColor : MonoBehaviour
{
    public Color ImgColor = Color.white;

    private Image m_pImage;

    void Awake()
    {
        m_pImage = GetComponent<Image>();
    }

    void LateUpdate()
    {
        m_pImage.color = ImgColor;
    }
}
