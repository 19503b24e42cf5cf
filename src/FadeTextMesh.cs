/*
 * Each time the object is enabled, the text mesh's material alpha is reset to startAlpha, then
 * falls by 1/duration per second once delay has passed.
 */
using UnityEngine;

public class FadeTextMesh : MonoBehaviour {

	public Color TextColor;
	public float delay=0f;
	public float duration;
	public float startAlpha=0f;

	private MeshRenderer meshRend;

	private float startTime;
	private float alpha=0f;
	
	void Start () {
		meshRend = GetComponent<MeshRenderer>();
	}

	void OnEnable(){
		startTime = Time.time;
		alpha = startAlpha;
		// OnEnable runs before Start on the first activation, while meshRend is still null, so the
		// first reset is skipped.
		if (meshRend != null) {
			meshRend.material.color = new Color(TextColor.r, TextColor.g, TextColor.b, alpha);
		}
	}

	void Update () {
		if (Time.time - startTime < delay) { //delay
			return;
		}

		//fade
		alpha -= Time.deltaTime / duration;
		meshRend.material.color = new Color(TextColor.r, TextColor.g, TextColor.b, alpha);
	}
}
