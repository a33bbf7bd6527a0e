namespace Tellenex.ArcadeCollection
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using TelleFen;

	/// <summary>
	/// Dialog for allowing a user two select two options from a modal message box
	/// </summary>
	public class PauseDialog : DialogBase
	{
		/// <summary>
		/// Constants for the pausedialog caption and buttons
		/// </summary>
		private const float HorizontalMargin = 32.0f;
		/// <summary>
		/// This is a fraction of the screen height, not pixels. On a 480-high screen the buttons
		/// sit at about 317.
		/// </summary>
		private const float VerticalPosition = 0.66f;

		public PauseDialog(Scene Owner, CloseHandler CloseAction)
			: base(Owner, CloseAction)
		{
		}

		/// <summary>
		/// Both buttons use Deactivate as their touch handler, so either one closes the dialog.
		/// </summary>
		public void Initialize(Texture2D Background, Texture2D ButtonSource, SpriteFont Font)
		{
			// Add a plain background and no header text
			AddBackground(Background, new Color(0, 0, 0, 0.5f), new Point(Constants.ScreenWidth, Constants.ScreenHeight));

			// Now put in the pause caption
			AddCaption(
				"PauseCaption", Font, "Paused",
				new Vector2(Constants.ScreenWidth / 2.0f, Constants.ScreenHeight / 3.0f),
				Color.White, 1.0f, 0.5f, DialogText.Alignment.Center, true);

			// Now add the two buttons
			AddButton(
				"ContinueButton",
				Deactivate,
				ButtonSource,
				Color.White,
				Font,
				"Continue",
				Color.Black,
				new Vector2(PauseDialog.HorizontalMargin, PauseDialog.VerticalPosition * Constants.ScreenHeight),
				0.5f,
				true);

			// Puts the button's right edge HorizontalMargin from the screen's right edge. A
			// 200-wide button on an 800-wide screen lands at X = 800 - 232 = 568.
			AddButton(
				"QuitButton",
				Deactivate,
				ButtonSource,
				Color.White,
				Font,
				"Quit",
				Color.Black,
				new Vector2(
					Constants.ScreenWidth - (ButtonSource.Width + PauseDialog.HorizontalMargin),
					PauseDialog.VerticalPosition * Constants.ScreenHeight),
				0.5f,
				true);
		}
	}
}
