/*
 * Draws health and hunger as two rows of a small point-filtered texture and assigns it to a
 * renderer every frame. Row 0 holds health and row 1 holds calories, each filled from the left in
 * proportion to its current value over its maximum.
 */
using UnityEngine;

public class StatusBar : MonoBehaviour {
	[SerializeField] private MeshRenderer renderer;
	[Header("Texture")]
	[SerializeField] private int horizontalResolution;
	[SerializeField] private Color healthColor;
	[SerializeField] private Color hungerColor;
	[SerializeField] private Color backgroundColor;
	private Health health;
	private Metabolism metabolism;
	private Texture2D texture;

	private void OnValidate() {
		// The width is rounded to the nearest power of two, so 100 gives log2 of about 6.64, which
		// rounds to 7, giving 128.
		this.horizontalResolution = (int)Mathf.Pow( 2, Mathf.Round( Mathf.Log( this.horizontalResolution, 2 ) ) );
		// At runtime an edit rebuilds the texture so it matches the new width.
		if (Application.isPlaying) SetupTexture();
	}

	private void Awake() {
		this.health = this.GetComponentInParent<Health>();
		this.metabolism = this.GetComponentInParent<Metabolism>();
		SetupTexture();
	}

	private void Update() {
		DrawHealthMeter();
		DrawHungerMeter();
		ApplyTexture();
	}

	private void SetupTexture() => this.texture = new Texture2D( this.horizontalResolution, 2 ) {
		filterMode = FilterMode.Point
	};

	private void DrawHealthMeter() {
		// A health of 30 out of 40 gives 0.75 of the row.
		var percent = this.health.CurrentHealth / this.health.MaxHealth;
		DrawMeter( percent, this.healthColor, 0 );
	}

	private void DrawHungerMeter() {
		var percent = this.metabolism.CurrentCalories / this.metabolism.MaxCalories;
		DrawMeter( percent, this.hungerColor, 1 );
	}

	private void DrawMeter( float percent, Color foreground, int y ) {
		// Rounding up lights at least one pixel for any positive fraction, so 0.1 of 128 is 12.8,
		// which lights 13 pixels.
		var lit = Mathf.CeilToInt( this.horizontalResolution * percent );
		for (var x = 0; x < this.horizontalResolution; x++) {
			this.texture.SetPixel( x, y, x < lit ? foreground : this.backgroundColor );
		}
	}

	private void ApplyTexture() {
		// Apply uploads the pixels set this frame, and the texture is then bound to the renderer's
		// own material instance.
		this.texture.Apply();
		this.renderer.material.SetTexture( "_MainTex", this.texture );
	}
}
