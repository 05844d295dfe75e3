using UnityEngine;

/// <summary>
/// Puts the recorded country's flag from Resources on this renderer.
/// </summary>
public class FlagControl : MonoBehaviour {
	Material flagMaterial;
	// Use this for initialization
	void Start () {
		// .material gives this renderer its own copy.
		flagMaterial = GetComponent<Renderer>().material;
		string url = CountryJsonData.Instance.GetRecordCountryIcon();
		Texture2D image = Resources.Load(url) as Texture2D;
		flagMaterial.SetTexture("_MainTex", image);

	}

	void OnDestroy () {
		// The copy that .material made belongs to this flag alone, so it goes with it.
		Destroy(flagMaterial);
	}

	
}
