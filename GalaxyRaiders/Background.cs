using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using TelleFen;

// Galaxy Raiders - Full-screen backdrops with parallaxing star fields
// Just the one image for all levels - tinting and frame anims could be
// used to make it seem more varied, depending on level.

namespace GalaxyRaiders
{
	public class Background
	{
		// Step sizes for the three layers - will be multiplied by the frame modifier at run-time
		// Three star layers, and one nebula layer - with player layer somewhere in the middle
		// Too small a step size and the pixels look a little sticky
		const int Layer = 0;					// Very back
		const int StarsPerLayer = 50;
		const int StarLayerCount = 3;
		const float NebulaStep = 0.2f;
		const float StarStep = 0.4f;
		const float GoFastStepMultiplier = 4f;

		// References
		private RaidersSceneBase _Owner;

		// Parallax layers - "random" offsets, read-only from the outside world
		private float _NebulaOffset;
		/// <summary>
		/// Indexed [layer][star]. Every star sits at (0,0) until Reset scatters them.
		/// </summary>
		private Vector2[][] _Stars;
		
		// Constructor
		public Background(RaidersSceneBase Owner)
		{
			// We need to know about the owner
			_Owner = Owner;

			// Initialize the star field in layers - restarts are taken care of elsewhere
			_Stars = new Vector2[StarLayerCount][];
			for(int cntr = 0; cntr < StarLayerCount; cntr++)
				_Stars[cntr] = new Vector2[StarsPerLayer];
		}
		
		// Logic: Move the background layers
		public void Update()
		{
			Update(false);
		}
		public void Update(bool GoFast)
		{
			// If we're supposed to be going fast, whack up the frame modifier
			float FrameModifier = 1f;
			if(GoFast)
				FrameModifier = GoFastStepMultiplier;
			
			// Parallax the back grounds - and then wrap
			_NebulaOffset = (_NebulaOffset + NebulaStep * FrameModifier) % Constants.ScreenHeight;
			// Farther-back layers move slower. Per update, layers 0, 1 and 2 move 0.4, 0.8 and 1.2
			// pixels, or 1.6, 3.2 and 4.8 when going fast. The modulo wraps Y back into the screen
			// height.
			for(int LayerCntr = 0; LayerCntr < StarLayerCount; LayerCntr++)
				for(int StarCntr = 0; StarCntr < StarsPerLayer; StarCntr++)
					_Stars[LayerCntr][StarCntr].Y = (_Stars[LayerCntr][StarCntr].Y + StarStep * (LayerCntr+1) * FrameModifier) % Constants.ScreenHeight;
		}
		
		// Rendering
		public void Draw(int LayerIndex)
		{
			if(LayerIndex == Layer)
			{
				// Two-shot background one to display and one ready to play
				_Owner.SpriteRenderer.Draw(TextureHandler.Textures["BG_Nebula"], new Vector2(0, _NebulaOffset), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.01f);
				// The second copy sits one screen height above the first, so as the offset runs
				// from 0 up to ScreenHeight the two together keep the screen covered.
				_Owner.SpriteRenderer.Draw(TextureHandler.Textures["BG_Nebula"], new Vector2(0, _NebulaOffset - Constants.ScreenHeight), null, Color.White, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.01f);
				
				// Star fields - layers of increasingly darker brightness, and smaller "pixel counts"
				for(int LayerCntr = 0; LayerCntr < StarLayerCount; LayerCntr++)
				{
					// Brightness scales with the layer index: 1/3, 2/3 and full white, so the
					// slowest layer is also the dimmest.
					Color StarColours = new Color(1f/StarLayerCount * (LayerCntr+1), 1f/StarLayerCount * (LayerCntr+1), 1f/StarLayerCount * (LayerCntr+1), 1f);
					for(int StarCntr = 0; StarCntr < StarsPerLayer; StarCntr++)
						_Owner.SpriteRenderer.Draw(TextureHandler.WhitePixel, _Stars[LayerCntr][StarCntr], null, StarColours, 0f, Vector2.Zero, 1f, SpriteEffects.None, 0.02f);
				}
			}
		}
		
		// Just pops you back into the starting position
		public void Reset()
		{
			// Back to the start
			_NebulaOffset = 0;
			// Re-randomises every star across the whole screen, so any previous pattern is lost.
			for(int LayerCntr = 0; LayerCntr < StarLayerCount; LayerCntr++)
				for(int StarCntr = 0; StarCntr < StarsPerLayer; StarCntr++)
					_Stars[LayerCntr][StarCntr] = new Vector2(Utility.GetNextRandom(Constants.ScreenWidth), Utility.GetNextRandom(Constants.ScreenHeight));
		}
	}
}
