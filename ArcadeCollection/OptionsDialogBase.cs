/*
 * Builds the shared frame of an options screen. Initialize adds a half-transparent full-screen
 * background and two centred captions, each CaptionYPos from the top or bottom edge, and
 * AddButtonColumn stacks buttons downward from a given point.
 */
namespace Tellenex.ArcadeCollection
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	public class OptionsDialogBase : DialogBase
	{
		/// <summary>
		/// Height consts for top and bottom caption.
		/// </summary>
		protected const float CaptionYPos = 30f;
		protected const float ButtonTopMargin = 200f;
        protected const float InterButtonSpace = 40f;
		protected const float TwoColumnMargin = 25f;

		/// <summary>
		/// Initializes a new instance of the <see cref="OptionsDialogBase"/> class.
		/// </summary>
		/// <param name="Owner">The owner scene containing this dialog</param>
		/// <param name="CloseAction">The action to take upon the dialog being closed</param>
		public OptionsDialogBase(
			Scene Owner,
			CloseHandler CloseAction)
			: base(Owner, CloseAction)
		{
		}

		public void Initialize(Texture2D Background, SpriteFont Font, string Caption)
		{
			AddBackground(Background, new Color(0, 0, 0, 0.5f), new Point(Constants.ScreenWidth, Constants.ScreenHeight));

			AddCaption(
				"SYS_Caption",
				Font,
				Caption,
				new Vector2(Constants.ScreenWidth / 2.0f, OptionsDialogBase.CaptionYPos),
				Color.White,
				1.0f,
				0.5f,
				DialogText.Alignment.Center,
				true);

			AddCaption(
				"SYS_TellenexLink",
				Font,
				"www.arcadegames.example/arcadecollection",
				new Vector2(Constants.ScreenWidth / 2.0f, Constants.ScreenHeight - OptionsDialogBase.CaptionYPos),
				Color.White,
				0.9f,
				0.5f,
				DialogText.Alignment.Center,
				true);

 		}

		/// <summary>
		/// Captions is a comma-separated list with one button per entry, and a '|' inside an entry
		/// splits its label into lines. For example, a top of (0,200) with "A,B|C" puts A at y 200
		/// and the two-line B/C button at y 280. ColumnTop is a struct copy, so the caller's vector
		/// is not moved.
		/// </summary>
		public void AddButtonColumn(
			string Captions,
			DialogButton.TouchHandler TouchCallback,
			Texture2D ButtonSource,
			Color ButtonTint,
			SpriteFont Font,
			Vector2 ColumnTop)
		{
			foreach (var caption in Captions.Split(','))
			{
				AddButton(
					caption,
					TouchCallback,
					ButtonSource,
					ButtonTint,
					Font,
					caption.Split('|'),
					Color.Black,
					ColumnTop,
					0.5f,
					true);

				ColumnTop.Y += DialogBase.ButtonHeight;
			}
		}

		/// <summary>
		/// Empty here. Buttons added by AddButtonColumn call the TouchCallback passed to it, not
		/// this method.
		/// </summary>
		protected virtual void HandleButtonTouch(string ButtonPressed)
		{
		}
	}
}
