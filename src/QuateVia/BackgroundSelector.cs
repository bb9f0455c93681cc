/*
 * Sets the scene background either to a plain camera colour or to a sprite on one object found by
 * the tag TAG_BACKGROUNDIMAGE, which is created on first use and reused afterwards.
 * SelectBackground parses a descriptor string and routes it to the colour or the sprite path.
 * Switching to a colour only disables that object's sprite renderer, so a later sprite call
 * re-enables the same object.
 */
using UnityEngine;

namespace QuateVia
{
	namespace ingame
	{
		public class BackgroundSelector
		{
			public static void SetDefaultBackgroundColor()
			{
				if(Ekapeli.Lukimat)
				{
					GameObject.Instantiate(Resources.Load("DefaultBackgrounds/BlueGradientBackground"));
				}
				else
				{
					GameObject.Instantiate(Resources.Load("DefaultBackgrounds/YellowGradientBackground"));
				}
			}
			
			public static void SetBackgroundColor(Color c)
			{
				ResetBackground ();
				
				// The sprite is hidden first so the camera's clear colour becomes visible.
				Camera.main.backgroundColor = c;
			}
			
			public static void SetBackgroundSprite(Sprite sprite)
			{
				// A null sprite, including a failed load from the string overload, falls back to
				// hiding the sprite object and instantiating the default prefab.
				if(sprite == null)
				{
					ResetBackground();
					SetDefaultBackgroundColor();
					return;
				}
				
				GameObject g = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
				if (g == null) 
				{
					g = new GameObject("Background");
					g.layer = LayerMask.NameToLayer("Background Image");
					g.tag = "TAG_BACKGROUNDIMAGE";
					// Placed five units forward on z.
					g.transform.position = Vector3.forward * 5f;
					
					SpriteRenderer sr = g.AddComponent<SpriteRenderer>();
					sr.sprite = sprite;
					
					ModuleBackground mb = g.AddComponent<ModuleBackground>();
				}
				else
				{
					SpriteRenderer sr = g.GetComponent<SpriteRenderer>();
					sr.sprite = sprite;
					// Re-enabled because ResetBackground may have disabled the renderer.
					sr.enabled = true;
					
					ModuleBackground mb = g.GetComponent<ModuleBackground>();
					mb.AdjustBackground();
				}
			}
			
			public static void SetBackgroundSprite(string spriteResPath)
			{
				Sprite s = ResourceList.Instance.GetSprite(spriteResPath);
				if(s == null)
				{
					Debug.LogWarning("Could not load background " + spriteResPath);
				}
				
				SetBackgroundSprite(s);
			}
			
			static void ResetBackground()
			{
				GameObject g = GameObject.FindGameObjectWithTag("TAG_BACKGROUNDIMAGE");
				if (g != null)
				{
					SpriteRenderer sr = g.GetComponent<SpriteRenderer>();
					
					if (sr != null)
						sr.enabled = false;
				}
			}
			
			public static void SelectBackground(string background)
			{
				if(background == null || background.Length <= 0)
				{
					SetBackgroundColor(Color.gray);
					return;
				}
				
				if(background.StartsWith("RGB:"))
				{
					// Expects "RGB:r,g,b" with 0 to 255 integers, so "RGB:255,128,0" becomes (1,
					// about 0.502, 0).
					string[] colors = background.Substring(background.IndexOf(":")+1).Split(',');
					
					Color c = Color.gray;
					try
					{
						c =  new Color(int.Parse(colors[0]) / 255f ,int.Parse(colors[1]) / 255f ,int.Parse(colors[2]) / 255f );
					}
					catch(System.Exception e)
					{
						// Too few parts or a non-numeric part ends here, leaving gray.
						c = Color.gray;
					}
					
					SetBackgroundColor(c);
					return;
				}
				
				SetBackgroundSprite(background);
			}
			

			public static void GenerateBackground()
			{
				string[] backgrounds = new string[] { "Field", "HauntedHouse", "Hills", "Island", "Nature" };
				// Random.Range with ints excludes the upper bound, so each of the five names can
				// be chosen.
				SetBackgroundSprite( "Backgrounds/" + backgrounds[Random.Range(0, backgrounds.Length)] );
			}

		}
	}
}
