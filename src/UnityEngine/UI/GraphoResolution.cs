/*
 * Extends the canvas scaler so that, after each scaling pass, it compares the effective DPI and
 * screen size with the last values seen and raises an event to subscribed listeners when either
 * differs. The DPI comes from ScreenDPI, falls back to the scaler's fallback DPI when zero, and is
 * replaced by a positive DPISimulator value. CallListener hands the cached values to one listener
 * on demand.
 */
using UnityEngine;

namespace UnityEngine.UI
{
	/// <summary>
	/// A canvas scaler that notifies listeners when the screen DPI or screen size changes.
	/// </summary>

	[ExecuteInEditMode]
	[RequireComponent(typeof(Canvas))]
	[AddComponentMenu("Layout/Grapho Resolution", 100)]
	public class GraphoResolution : CanvasScaler
	{
		/// <summary>
		/// Both start at zero, so the first pass with a nonzero DPI or screen size notifies
		/// listeners.
		/// </summary>
		float prevDPI;
		Canvas canvas;
		Vector2 prevScreenSize = Vector2.zero;
		protected GraphoResolution () { }

		event OnCanvasScale CanvasScaleListeners;

		protected override void OnEnable()
		{
			canvas = GetComponent<Canvas>();
			base.OnEnable();
		}

		protected override void Handle()
		{
            // Runs first so listeners receive the scale factor just computed.
            base.Handle();
            float dpi = ScreenDPI.DPI;
            dpi = dpi == 0 ? m_FallbackScreenDPI : dpi;
            if (DPISimulator.Instance != null && DPISimulator.Instance.forceTestingDPI > 0)
                dpi = DPISimulator.Instance.forceTestingDPI;
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            // A rotation from 1080x1920 to 1920x1080 at the same DPI still fires.
            if (dpi != prevDPI || screenSize != prevScreenSize)
            {
                prevScreenSize = screenSize;
                prevDPI = dpi;
                if (CanvasScaleListeners != null)
                    CanvasScaleListeners(canvas, canvas.scaleFactor, prevScreenSize, dpi);
            }
		}

        public void ForceScaleUpdate()
        {
            Handle();
        }

        public void AddCanvasScaleListerer(OnCanvasScale method, bool callImmediately = true)
        {
            CanvasScaleListeners += method;
            // Before any change is detected, the listener receives zero size and DPI.
            if (callImmediately)
                CallListener(method);
        }

        /// <summary>
        /// Calls a single listener directly with the current canvas scale, screen size and DPI.
        /// </summary>
        public void CallListener(OnCanvasScale method)
        {
            if (canvas != null)
                method(canvas, canvas.scaleFactor, prevScreenSize, prevDPI);
        }

		public void RemoveCanvasScaleListener(OnCanvasScale method) 
		{
			CanvasScaleListeners -= method;
		}
	}

	public delegate void OnCanvasScale(Canvas canvas, float scaleFactor, Vector2 screenSize, float dpi);
}
