/*
 * Updates one segment of the worm each step: on a progress change it refreshes sprites, fin growth
 * and sizes, then it chases the segment ahead and animates glow and scale. A part with no Target
 * acts as the head, pulsing and driving the glow, which each tail copies with a lag.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class WormPart : MonoBehaviour {
	readonly int[,] colors = new int[,] { { 0xc9ebca, 0xc9ebd7 }, { 0xefbfee, 0xdabfef }, { 0xefcabf, 0xefbfc6 }, { 0xbfd5ef, 0xbfc6ef }, { 0xefefbf, 0xefe7bf } };

	public Worm worm;

	public WormPart Target { get; internal set; }

	public GameObject fins;
	public Sprite[] finSprites;

	public Sprite[] tailSprites;

	SpriteRenderer finsRenderer;
	Transform finsTrans;

	public float followingSpeed = 75;
	public float turnSpeed = 360;

	/// <summary>
	/// Recorded at the start of each UpdatePosition; the part following this one chases it.
	/// </summary>
	Vector3 oldLogicalPosition;
	protected float radius;

	/// <summary>
	/// Starts at -1 so the first update with a worm normally refreshes the visuals.
	/// </summary>
	int myProgress = -1;

	float scaleTimer = 0;
	float finScale = 0; // fin base scale
	float baseScale = 0; // body base scale
	float finsGrowth = 0; // how fully grown are the fins

	float glowCounter = 0;

	public int PartId { get; internal set; }

	public SpriteRenderer wormPartRenderer { get; private set; }

	public bool ShowFins {
		get { return this.finsRenderer.enabled; }
		set { this.finsRenderer.enabled = value; }
	}

	public float Radius {
		get { return this.wormPartRenderer == null ? 0 : this.wormPartRenderer.bounds.extents.x; }
	}

	public static Color CreateColor(int rgb) {
		return new Color32((byte) ((rgb >> 16) & 0xFF), (byte) ((rgb >> 8) & 0xFF), (byte) (rgb & 0xFF), 255);
	}

	void Awake() {
		wormPartRenderer = GetComponent<SpriteRenderer>();
		
		finsRenderer = fins.GetComponent<SpriteRenderer>();
		
		finsTrans = fins.transform;
		ShowFins = false;
		
		if (PartId % 2 == 1) {
			finsGrowth = -1.5f;
		} else {
			finsGrowth = -2;
		}
	}

	protected void UpdatePosition(float deltaTime) {
		oldLogicalPosition = transform.root.position;
		if (Target) {
			float ofs = followingSpeed;
			if (worm && worm.State == Worm.WormState.EATING) {
				ofs *= 2;
			}
			
			Transform trans = gameObject.transform;
			Vector3 pos = trans.position;
			
			float toTargetX = Target.oldLogicalPosition.x - pos.x;
			float toTargetY = Target.oldLogicalPosition.y - pos.y;
			float length = Mathf.Sqrt((toTargetX * toTargetX) + (toTargetY * toTargetY));
			// The step is the offset times distance times speed, so it grows with the square of
			// the gap: a 0.1 gap at speed 75 moves 0.75 units per second.
			toTargetX *= length * ofs;
			toTargetY *= length * ofs;

			trans.position = new Vector3(
				pos.x + toTargetX * deltaTime,
				pos.y + toTargetY * deltaTime,
				pos.z
			);

			TurnTowards(Target.transform.position - trans.position, turnSpeed * deltaTime);
		}
	}

	public void TurnTowards(Vector3 direction, float turnSpeed) {
		float targetRotation = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		// Rotates the fins' z angle toward the direction by at most turnSpeed degrees, taking the
		// shorter way round.
		float rotationZ = Mathf.MoveTowardsAngle(finsTrans.eulerAngles.z, targetRotation, turnSpeed);
		finsTrans.eulerAngles = new Vector3(0, 0, rotationZ);
	}

	public void UpdatePart(float deltaTime, WormPart rootPart, int index, int numParts) {
		if ((worm) && (worm.Progress != myProgress)) {
			myProgress = worm.Progress;
			// updates the fins
			int colorIndex = worm.Progress % colors.GetLength(0);

			int col = colorIndex;
			if (Target != null) {
				finsRenderer.sprite = finSprites[((PartId + 1) % 5) == 0 ? 1 : 0];
			}

			finsRenderer.color = CreateColor(colors[col, 0]);

			wormPartRenderer.sprite = tailSprites[index % tailSprites.Length];
			
			// The sine of the id varies sizes along the body: body from 0.8 to 1.0, fins from 0.5
			// to 1.0.
			baseScale = (PartId < 0) ? 1 : 0.9f + Mathf.Sin(1.5f * (PartId + 1)) * 0.1f;
			finScale = (PartId < 0) ? 1 : 0.75f + Mathf.Sin(1.5f * (PartId + 1)) * 0.25f;

			// Fins grow 0.01 per progress point past the part's id, capped at 1: progress 30 and
			// id 2 give 0.28; until the value is positive the fins stay hidden.
			finsGrowth = Mathf.Min((myProgress - PartId) * 0.01f, 1);
			if ((finsGrowth > 0) && (!ShowFins)) {
				ShowFins = true;
			}
		}

		UpdatePosition(deltaTime);

		float val = Mathf.Sin(glowCounter);
		float finAlpha = Mathf.Clamp(0.75f + val * 0.5f, 0, 1f);
		float finBrightness = Mathf.Clamp(1 + val * 0.25f, 0f, 1f);
		finsRenderer.color = new Color(finBrightness, finBrightness, finBrightness, finAlpha);

		if (Target) {
			// Set size according to index size.
			float maxsize = numParts;
			// Parts shrink toward the tail: with four parts, id 2 gets 0.9 − 0.5·0.7 = 0.55 of the
			// head's scale.
			float size = rootPart.transform.lossyScale.y * (0.9f - (PartId) / maxsize * 0.7f);

			fins.SetScale(finsGrowth > 0 ? finScale * finsGrowth * 1.1f : 0.001f);
			
			// Dims red and green but keeps blue, so later parts look bluer: id 2 of four gives
			// 0.825.
			float brightness = 1 - (PartId) / maxsize * 0.35f;
			wormPartRenderer.color = new Color(brightness, brightness, 1, 1);

			gameObject.SetScale(baseScale * size);

			// Each tail lags its target's glow by 0.5 rad, so the pulse travels down the body.
			glowCounter = Target.glowCounter - 0.5f;
		} else {
			glowCounter += 6f * Time.deltaTime;

			scaleTimer += 2.0f * deltaTime;
			// The head pulses between 1.0 and 1.1, and its fin scale divides by this value.
			float scale = 1.05f + Mathf.Sin(scaleTimer) * 0.05f;
			
			gameObject.SetScale(scale);

			fins.SetScale(finsGrowth > 0 ? 1.0f / scale * finsGrowth * 1.4f : 0.001f);
		}
	}
}
