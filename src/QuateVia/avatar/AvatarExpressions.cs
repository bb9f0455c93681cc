using Candlelight;
using UnityEngine;

namespace QuateVia.avatar
{
	public class AvatarExpressions : MonoBehaviour
	{
		/* Happiness - how happy a character is. Used to animate the avatar's mood.
		 * Positive values indicate a happy avatar, negative values an unhappy avatar.*/
		[PropertyBackingField("Happiness", typeof(RangeAttribute), new object[] { -1f, 1f })]
		[SerializeField] float _happiness;

		/* Hold an expression for a certain time, preventing fading */
		public float HoldExpressionFor
		{
			get;
			set;
		}

		[SerializeField]
		SkinnedMeshRenderer skin;

		/// <summary>
		/// Gets or sets the happiness (min=-1, max=+1)
		/// </summary>
		public float Happiness
		{
			get
			{
				return _happiness;
			}
			set
			{
				_happiness = Mathf.Clamp( value, -1f, 1f );
				UpdateSkin();
			}
		}

		public void Start ()
		{
			if( skin == null ) {
				GameObject head = TransformExtensions.FindTransformInChildren( transform, "HeadModel" ).gameObject;
				skin = head.GetComponent<SkinnedMeshRenderer>();
			}

			UpdateSkin();
		}
			
		private void UpdateSkin()
		{
			if( skin != null )
			{
				// Only one shape is nonzero at a time, e.g. happiness -0.5 gives Sad 50, Smile 0.
				skin.SetBlendShapeWeight( (int)SkinHeadShapes.SadIndex, _happiness < 0 ? -_happiness * 100 : 0 );
				skin.SetBlendShapeWeight ( (int) SkinHeadShapes.SmileIndex, _happiness > 0 ? _happiness * 100 : 0 );
			}
		}

		public void Update()
		{
			// While a hold is running, happiness does not fade.
			if ( HoldExpressionFor > 0 ) {
				HoldExpressionFor -= Time.deltaTime;
			}
			else {
			
				// Happiness fades toward 0: joy at 0.15/s (1 to 0 in about 6.7 s), sadness faster
				// at 0.4/s. Each step goes through the setter, so the skin updates.
				if ( Happiness > 0 ) {
					Happiness -= Time.deltaTime * 0.15f;
					if ( Happiness < 0 ) {
						Happiness = 0;
					}
				}
				if ( Happiness < 0 ) {
					Happiness += Time.deltaTime * 0.4f;
					if ( Happiness > 0 ) {
						Happiness = 0;
					}	
				}

			}
		}
	}
}
