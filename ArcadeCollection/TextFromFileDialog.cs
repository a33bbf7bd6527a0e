namespace Tellenex.ArcadeCollection
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	public class TextFromFileDialog : OptionsDialogBase
	{
		public TextFromFileDialog(Scene Owner,
			CloseHandler CloseAction)
			: base(Owner, CloseAction)
		{
		}

		public void Initialize(
			Texture2D Background,
			Texture2D ButtonSource,
			SpriteFont Font,
			string TitleText,
			string InstructionsFile,
			Vector2 Origin)
		{
			// Nearly all dialogs will have the standard header and footer
			Initialize(Background, Font, TitleText);

			// Add one caption per line of the instructions file
			var lines = FileHandler.LoadLocalTextFile(InstructionsFile);
			// An empty file adds no captions. Each line sits 20 pixels below the previous one, so
			// Line_3 lands at Origin.Y + 60.
			for (int i = 0; i < lines.Count; i++)
			{
				AddCaption("Line_" + i, Font, lines[i], Origin, Color.White, 1.0f, 0.5f, DialogText.Alignment.Left, true);
				Origin.Y += LineHeight;
			}
		}
	}
}
