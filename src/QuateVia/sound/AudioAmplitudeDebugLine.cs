/*
 * Plots each amplitude an AmplitudeMonitor reports as one point of a 100-point line across the
 * main camera's view. Awake subscribes to the monitor and lays every point flat at mid-height.
 * Each change event then overwrites one point and moves a cube marker onto it, sweeping left to
 * right and wrapping back to the left edge.
 */
using System;
using UnityEngine;

namespace QuateVia.sound
{
    public class AudioAmplitudeDebugLine : MonoBehaviour
    {
		private const int lineDetail = 100;

		[SerializeField]
		LineRenderer line;
		[SerializeField]
		GameObject linePositionIndicator;

		int lineIndex = 0;

		/// <summary>
		/// Divisor that scales plotted amplitudes. It starts at 1, only grows, and is updated once
		/// per completed sweep.
		/// </summary>
		float lastSweepMaxAmplitude = 1;
		float currentSweepMaxAmplitude = 0;

		public AmplitudeMonitor amplitudeMonitor;
		
		void Awake()
		{
			if (amplitudeMonitor == null) {
				// The monitor must be assigned before Awake runs, because the subscription below
				// needs it.
				throw new Exception("AudioAmplitudeDebugLine requires a reference to a AmplitudeMonitor instance!");
			}
			
			amplitudeMonitor.AmplitudeChangedListener += HandleAmplitudeChanged;
			
			InitializeLine();
		}
		
		void HandleAmplitudeChanged (float previous, float current)
		{
			UpdateLine(current);
		}
		
		static Vector3 CameraViewPortRelativePosition(Camera camera, float tx, float ty)
		{
            // Corners of the view on a plane 0.1 units past the near clip plane; tx and ty of 0.5
            // give the view's centre.
            var min = camera.ViewportToWorldPoint(new Vector3(0, 0, camera.nearClipPlane + 0.1f));
            var max = camera.ViewportToWorldPoint(new Vector3(1, 1, camera.nearClipPlane + 0.1f));
            var rangeX = max.x - min.x;
            var rangeY = max.y - min.y;
            return new Vector3(min.x + (rangeX * tx), min.y + (rangeY * ty), min.z);
		}
		
		private void InitializeLine()
		{
            if (line == null)
            {
				line = new GameObject("Amplitude Curve").AddComponent<LineRenderer>();
				line.SetWidth(0.01f, 0.01f);
            }

			line.gameObject.SetActive(true);
			line.SetVertexCount(lineDetail);
			
			if(linePositionIndicator == null) {
				linePositionIndicator = GameObject.CreatePrimitive(PrimitiveType.Cube);
				linePositionIndicator.transform.SetParent(line.transform);
				linePositionIndicator.transform.localScale = Vector3.one * 0.025f;
			}
			linePositionIndicator.SetActive(true);
			
			for (int i = 0; i < lineDetail; i++) {
				line.SetPosition(i, CameraViewPortRelativePosition(Camera.main, (float)i / lineDetail, 0.5f));
			}
		}
		
		void UpdateLine(float amplitude)
		{			
			// With a divisor of 1, an amplitude of 0.4 maps to viewport height 0.7 and -1 maps to
			// the bottom edge; values above the divisor fall outside the view.
			float normalizedAmplitude = amplitude / lastSweepMaxAmplitude;
			
			Vector3 current = CameraViewPortRelativePosition(Camera.main, (float)lineIndex / lineDetail, normalizedAmplitude * 0.5f + 0.5f);
			line.SetPosition(lineIndex, current);
			if(linePositionIndicator != null) {
				linePositionIndicator.transform.position = current;
			}
			
			currentSweepMaxAmplitude = Mathf.Max(currentSweepMaxAmplitude, amplitude);
			lineIndex = (lineIndex + 1) % lineDetail;
			
			// After point 99 the index wraps to 0, and this sweep's peak is folded into the
			// divisor for the next pass.
			if (lineIndex == 0) {
				lastSweepMaxAmplitude = Mathf.Max(lastSweepMaxAmplitude, currentSweepMaxAmplitude);
				currentSweepMaxAmplitude = 0;
			}
		}
    }
}
