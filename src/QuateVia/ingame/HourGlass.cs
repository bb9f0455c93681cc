/*
 * Timer bar backed by a UI Slider, which is found in the scene by name or else loaded from
 * Resources and instantiated. Setting CurrentTime turns the elapsed time into a fraction of
 * maxTime, clamped to 0–1, and shows it as a bar that empties. For example, 3 s out of 10 gives
 * 0.3, so the slider value is 0.7. The bar starts full, and StartHourglass must set maxTime before
 * CurrentTime is used.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
	public class HourGlass
	{
		private const string INSTANCE_NAME="HourGlass";
		private Slider slider;
		
		private RectTransform fillRect;
		private Image fillImage;

		private GameObject hourGlassObj;

		public float maxTime
		{
			get;
			private set;
		}

        private float _currentTime;
		public float CurrentTime
		{
			get
			{
				return _currentTime;
            }
			set
			{
                _currentTime = value;
				// The fraction is clamped, so times past maxTime still show an empty bar instead
				// of a negative slider value.
				position=Mathf.Clamp(_currentTime/maxTime,0f,1f);
				if(slider!=null)
				{
					slider.value=1f-position;
				}
			}
		}
		
		private float position=1f;
		
		public HourGlass()
		{
			hourGlassObj=GameObject.Find(INSTANCE_NAME);
			if(hourGlassObj==null)
			{
				// The instance is renamed so that a later GameObject.Find by this name locates it.
				hourGlassObj=Object.Instantiate(Resources.Load(INSTANCE_NAME)) as GameObject;
				hourGlassObj.name=INSTANCE_NAME;
			}
			
			slider=hourGlassObj.GetComponent<Slider>();
			slider.value=position;
			// The fill Image found at this path backs the color property.
			fillRect=hourGlassObj.transform.Find("Fill Area/Fill") as RectTransform;
			fillImage=fillRect.GetComponent<Image>();
			hourGlassObj.SetActive(true);
		}
		
		public virtual void StartHourglass(float seconds)
		{
			maxTime=seconds;
			// Resetting to zero elapsed time refills the bar to a slider value of 1.
			position=0.0f;
			CurrentTime=0.0f;
		}
		
		public virtual void EndTrial()
		{
			if(position>=1f)
			{
				position=1f;
			}
		}
		
		public Vector3 barPosition
		{
			get
			{
				return Vector3.zero;
			}
		}

		public Color color
		{
			get
			{
				return fillImage.color;
			}
			set
			{
				fillImage.color=value;
			}
		}

		public bool visible
		{
			get
			{
				return hourGlassObj.activeSelf;
			}
			set
			{
				hourGlassObj.SetActive(value);
			}
		}
	}
}
