/*
 * Shows a how-to-play dialog from an instructions file: the shorter Initialize supplies a default
 * origin, and the longer adds the fixed title before calling the six-argument Initialize.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using TelleFen;

namespace Tellenex.ArcadeCollection
{
  public class HowToPlayDialog : TextFromFileDialog
  {
    public HowToPlayDialog(Scene Owner, CloseHandler CloseAction) : base(Owner, CloseAction) { }

    public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font, string InstructionsFile)
    {
      // Origin (10, 75) is used whenever the caller gives none.
      Initialize(Background, ButtonSource, Font, InstructionsFile, new Vector2(10, 75));
    }
    public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font, string InstructionsFile, Vector2 Origin)
    {
      Initialize(Background, ButtonSource, Font, "How to Play", InstructionsFile, Origin);
    }
  }
}
