using System;
using Microsoft.Xna.Framework;

using TelleFen;

// Galaxy Raiders - Marker to indicate bonus (cleared a formation, cleared the level)

namespace GalaxyRaiders
{
	public class BonusMarker : MobileObject
	{
		// Rendering order
		const int RenderLayer = 4;

		// Growth rate - float up and fade out
		const float MovementStep = -3f;
		const float ColourStep = 24f;

		// For convenience, the message is passed in via a property rather than explicitly setting the text
		// Text is tough to format directly - Position (the top-left position in basic 2D games) is centre points
		// on text anchors. Ugh.
		private string _ToDisplay;
		public string ToDisplay
		{
			set { _ToDisplay = value;
					// Shifts Position by half the measured text so the given point ends up as the
					// text's centre. Each assignment subtracts again, so Position must be reset to
					// the wanted centre before every assignment.
					Position -= _Owner.Font.MeasureString(value) / 2.0f;
					Fade = Color.White;
					Active = true;
					Visible = true; }
		}
		
		// Constructor
		public BonusMarker(RaidersSceneBase Owner) : base( Owner )
		{
			ToDisplay = "";
			Velocity.Y = MovementStep;
		}
		
		// Change sprite (if appropriate) and check position/colour depending on availability
		override public void Update()
		{
			// Move as normal
			base.Update();
			
			if(Active)
			{
				// Fades white to yellow to red to clear, one channel at a time. At 24 per update
				// each channel takes 11 updates (255 - 240 = 15, then 0), so it takes 33 updates
				// plus one more to deactivate.
				if(Fade.B > 0)
					Fade.B = (byte)Math.Max(0.0f, Fade.B - ColourStep);
				else if(Fade.G > 0)
					Fade.G = (byte)Math.Max(0.0f, Fade.G - ColourStep);
				else if(Fade.R > 0)
				{
					Fade.R = (byte)Math.Max(0.0f, Fade.R - ColourStep);
					// Alpha only drops in the red phase. It starts at 255 like red, so the two
					// reach zero on the same update.
					Fade.A = (byte)Math.Max(0.0f, Fade.A - ColourStep);
				}
				else
				{
					Active = false;
					Visible = false;
				}
			}
		}
		
		// -- RENDERING
		//
		// Specific overrides for drawing this mobile object
		
		override public void Draw(int LayerIndex)
		{
			if(LayerIndex == RenderLayer)
				_Owner.SpriteRenderer.DrawString(_Owner.Font, _ToDisplay, Position, Fade);
		}
	}
}
