namespace Tellenex.ArcadeCollection
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;

	public class StartScreenDialog : DialogBase
	{
		/// <summary>
		/// Two start screen display types are supported
		/// </summary>
		public enum DisplayStyle { Stack, Strip };

		/// <summary>
		/// Constants for the start screen button captions
		/// </summary>
		private const string ButtonCaptions = "Add|Credit,Options|& Info,Refund|Credit,Start";

		/// <summary>
		/// Constants for the start screen when displaying at default width
		/// </summary>
		private const int StackWidth = 480;
		private const int StackHeight = 160;
		private const float StackMargin = 20.0f;

		/// <summary>
		/// Constants for the start screen when displaying at bottom of the screen they define
		/// the strip width and height, as well as the margin if necessary.
		/// </summary>
		private const int StripWidth = 800;
		private const int StripHeight = 80;
		private const float StripMargin = 10.0f;

		/// <summary>
		/// Copy of the rectangle for the strip, so we don't have to recalculate
		/// all the time, it never changes after declaration.
		/// </summary>
		private Rectangle _CreditStripLocation;

		/// <summary>
		/// Number of plays allowable at once.
		/// </summary>
		private int _MaximumCredit;

		/// <summary>
		/// On update, check to see if the base previously found CreditManager 
		/// stats available altered - if so, go an change the on screen captions.
		/// </summary>
		private int _LastKnownCredit;

		/// <summary>
		/// Timer to count time before giving up on trying to get web credit total.
		/// </summary>
		private int _WebCreditTimer;

		/// <summary>
		/// The top of the buttons in the dialog, based on whether it has to display
		/// the credit strip permanently, on the base at bottom of the screen where the first
		/// load screen was. This is calculated dynamically as we go, as it is always the
		/// bottom of the credit strip when there is one.
		/// </summary>
		private float _ButtonTopY;

		/// <summary>
		/// The left margin of the content within the dialog.
		/// </summary>
		private float _Margin;

		/// <summary>
		/// If we didn't have to display a strip, we can use this as a small
		/// left hand margin for the Tellenex Cabinet logo.
		/// </summary>
		private float _CabinetLeftX;

        private const int CreditGetTimeoutInUpdates = 100;

		/// <summary>
		/// Initializes a new instance of the <see cref="StartScreenDialog"/> class, calculating
		/// the location and size of all dialog elements based on whether it is to be displayed
		/// as a strip at the bottom of the page, or at default size - centre left of the display.
		/// </summary>
		/// <param name="Owner">The owner scene containing this dialog</param>
		/// <param name="Location">The actual location of the top left corner of the dialog</param>
		/// <param name="MaximumCredit">The uMaximum credit.</param>
		/// <param name="Style">The style.</param>
		/// <param name="CloseAction">The action to take upon the dialog being closed</param>
		public StartScreenDialog(
			Scene Owner,
			Vector2 Location,
			CloseHandler CloseAction,
			int MaximumCredit,
			DisplayStyle Style)
			: base(Owner, CloseAction)
		{
			// In both styles the dialog grows upward from Location, so Location is its bottom-left
			// corner.
			if (Style == StartScreenDialog.DisplayStyle.Strip)
			{
				_CreditStripLocation = new Rectangle(
					(int)Location.X,
					(int)Location.Y - StartScreenDialog.StripHeight,
					StartScreenDialog.StripWidth,
					StartScreenDialog.StripHeight);
				_ButtonTopY = _CreditStripLocation.Y;
				// In strip style the logo sits after the row of buttons. With four captions it
				// starts 4×ButtonWidth + 10 from the strip's left edge.
				_CabinetLeftX = (ButtonCaptions.Split(',').Length * ButtonWidth) + StartScreenDialog.StripMargin;
				_Margin = StartScreenDialog.StripMargin;
			}
			else
			{
				_CreditStripLocation = new Rectangle(
					(int)Location.X,
					(int)Location.Y - StartScreenDialog.StackHeight,
					StartScreenDialog.StackWidth,
					StartScreenDialog.StackHeight);
				// In stack style the buttons run along the bottom edge of the 160-high block.
				// Their top works out to Location.Y - ButtonHeight.
				_ButtonTopY = _CreditStripLocation.Y + _CreditStripLocation.Height - ButtonHeight;
				_CabinetLeftX = StartScreenDialog.StackMargin;
				_Margin = StartScreenDialog.StackMargin;
			}

			_MaximumCredit = MaximumCredit;
			// Starting at zero means the first Update with non-zero credit refreshes the captions.
			// Zero credit gets no refresh until Activate.
			_LastKnownCredit = 0;
			_WebCreditTimer = 0;
		}

		public virtual void Initialize(
			Texture2D BackgroundSource,
			Texture2D ButtonSource,
			Texture2D LogoSource,
			SpriteFont Font)
		{
			string[] captions = ButtonCaptions.Split(',');
			for (int i = 0; i < captions.Length; i++)
			{
				// Buttons are laid left to right, ButtonWidth apart, from the strip's left edge.
				// Their fades are set in Activate.
				AddButton(
					captions[i],
					HandleButtonTouch,
					ButtonSource,
					Color.White,
					Font,
					captions[i].Split('|'),
					Color.Black,
					new Vector2(
						_CreditStripLocation.X + (StartScreenDialog.ButtonWidth * i),
						_ButtonTopY),
					0.5f,
					false);
			}

			// The background texture is stretched to the whole strip size.
			AddImage(
				"StripTop",
				BackgroundSource,
				new Vector2(_CreditStripLocation.X, _CreditStripLocation.Y),
				Color.White,
				0.4f,
				BackgroundSource.Bounds,
				new Point(_CreditStripLocation.Width, _CreditStripLocation.Height),
				true);

			AddImage(
				"SmallLogo",
				LogoSource,
				new Vector2(_CreditStripLocation.X + _CabinetLeftX, _CreditStripLocation.Y),
				Color.White,
				0.5f,
				LogoSource.Bounds,
				new Point(LogoSource.Width, LogoSource.Height),
				true);

			AddCaption(
				"BrandText",
				Font,
				"ElvaZa Collection",
				new Vector2(
					_CreditStripLocation.X + _CreditStripLocation.Width - _Margin,
					_CreditStripLocation.Y + StartScreenDialog.StackMargin),
				Color.White,
				1.0f,
				0.6f,
				DialogText.Alignment.Right,
				true);

			// Both info lines start empty and are filled by SetCreditCaptions. InfoText2 sits 20
			// pixels below InfoText1.
			AddCaption(
				"InfoText1",
				Font,
				"",
				new Vector2(
					_CreditStripLocation.X + _CreditStripLocation.Width - _Margin,
					_CreditStripLocation.Y + StartScreenDialog.ButtonHeight / 2),
				Color.White,
				1.0f,
				0.6f,
				DialogText.Alignment.Right,
				false);

			AddCaption(
				"InfoText2",
				Font,
				"",
				new Vector2(
					_CreditStripLocation.X + _CreditStripLocation.Width - _Margin,
					_CreditStripLocation.Y + StartScreenDialog.ButtonHeight / 2 + 20),
				Color.White,
				1.0f,
				0.6f,
				DialogText.Alignment.Right,
				false);
		}

		/// <summary>
		/// Captions are rebuilt only when the available credit count changes, not on every update.
		/// </summary>
		public override void Update()
		{
			if (CreditManager != null)
			{
				if (_LastKnownCredit != CreditManager.AvailableCredits)
				{
					_LastKnownCredit = CreditManager.AvailableCredits;
					SetCreditCaptions();
				}

                if (CreditManager.UnableToGetWebStats)
                {
                    // The counter holds at the limit rather than growing. After 100 updates
                    // without web stats the warning line is shown.
                    _WebCreditTimer = Math.Min(_WebCreditTimer + 1, CreditGetTimeoutInUpdates);
                    if (_WebCreditTimer == CreditGetTimeoutInUpdates)
                    {
                        // Because the timer holds at the limit, Show is called again on every
                        // later update while web stats stay unavailable.
                        Captions["InfoText2"].Show(SingleFadeStep);
                    }
                }
			}

			base.Update();
		}

		public override void Activate()
		{
			// Need the explicit reset to default of button transparencies etc, otherwise
			// we get flashes on screen when restoring a recently used dialog during the time when it is,
			// in fact, being hidden or closed. Nasty....
			base.Activate();

			// Refund and Start begin half faded until credit is allocated. Resetting the timer
			// makes the web warning wait a full timeout again.
			Captions["InfoText1"].Text = "";
			Captions["InfoText2"].Text = "";
			Buttons["Add|Credit"].Fade = 1.0f;
			Buttons["Options|& Info"].Fade = 1.0f;
			Buttons["Refund|Credit"].Fade = 0.5f;
			Buttons["Start"].Fade = 0.5f;
			_WebCreditTimer = 0;

			if (CreditManager != null)
			{
				SetCreditCaptions();
			}
		}

		/// <summary>
		/// Does nothing when there is no CreditManager or CreditsPerPlay is zero or less. The
		/// captions then stay as Activate cleared them.
		/// </summary>
		private void SetCreditCaptions()
		{
			// If billing price should be zero, we just won't have any captions to display.
			if (CreditManager != null && CreditManager.CreditsPerPlay > 0)
			{
				Captions["InfoText1"].Show(DialogBase.SingleFadeStep);

				if (CreditManager.Freeplay)
				{
					Captions["InfoText1"].Text = "FREE PLAY";
					Buttons["Add|Credit"].Dim(SingleFadeStep);
					Buttons["Start"].Show(SingleFadeStep);
				}
				else if (CreditManager.CreditInDebt)
				{
					Captions["InfoText1"].Text = "NO CREDIT - See Options";
					Buttons["Add|Credit"].Dim(SingleFadeStep);
				}
				else
				{
					Captions["InfoText1"].Text = "Credit: " +
						CreditManager.GameCreditAllocated.ToString() +
						" (" +
						CreditManager.GameCreditAvailable.ToString() +
						" available)";
				}

                // The warning text is always set. Only its fade keeps it hidden until Update has
                // counted CreditGetTimeoutInUpdates.
                Captions["InfoText2"].Text = "No web access - limited credit";

				if (_WebCreditTimer < CreditGetTimeoutInUpdates)
				{
					Captions["InfoText2"].Fade = 0f;
				}

				// Add is dimmed once AllocatedCredits reaches _MaximumCredit.
				if (CreditManager.AllocatedCredits > 0)
				{
					Buttons["Refund|Credit"].Show(DialogBase.SingleFadeStep);
					Buttons["Start"].Show(DialogBase.SingleFadeStep);

					if (CreditManager.AllocatedCredits >= _MaximumCredit)
					{
						Buttons["Add|Credit"].Dim(DialogBase.SingleFadeStep);
					}
				}
			}
		}

		/// <summary>
		/// Cases are matched in the space-joined form ("Add Credit"), while Buttons is keyed by the
		/// '|' form.
		/// </summary>
		private void HandleButtonTouch(string ButtonPressed)
		{
			switch (ButtonPressed)
			{
				case "Add Credit":
					// Touches are ignored in freeplay, in debt, or at the limit. With a maximum of
					// 3 at 2 credits per play, allocation continues up to 6.
					if (!CreditManager.Freeplay &&
						!CreditManager.CreditInDebt &&
						CreditManager.AllocatedCredits < _MaximumCredit * CreditManager.CreditsPerPlay)
					{
						CreditManager.AllocateCredit();
						Captions["InfoText1"].Text = "Credit: " + CreditManager.GameCreditAllocated.ToString()
							+ " (" + CreditManager.GameCreditAvailable.ToString() + " available)";
						Buttons["Start"].Show(DialogBase.SingleFadeStep);
						Buttons["Refund|Credit"].Show(DialogBase.SingleFadeStep);

						if (CreditManager.AllocatedCredits >= _MaximumCredit)
						{
							Buttons["Add|Credit"].Dim(DialogBase.SingleFadeStep);
						}
					}
					break;

				// The pressed button's name goes to Deactivate, so the close handler can tell
				// which button closed the dialog.
				case "Options & Info":
					Deactivate(ButtonPressed);
					break;

				case "Refund Credit":
					// Refund always dims Start and Refund and re-shows Add, whatever allocation
					// remains.
					CreditManager.RefundCredit();
					Captions["InfoText1"].Text = "Credit: " + CreditManager.GameCreditAllocated.ToString()
						+ " (" + CreditManager.GameCreditAvailable.ToString() + " available)";
					Buttons["Start"].Dim(DialogBase.SingleFadeStep);
					Buttons["Refund|Credit"].Dim(DialogBase.SingleFadeStep);
					Buttons["Add|Credit"].Show(DialogBase.SingleFadeStep);
					break;

				case "Start":
					// Start is ignored unless credit is allocated or freeplay is on.
					if (CreditManager.AllocatedCredits > 0 || CreditManager.Freeplay)
					{
						Deactivate(ButtonPressed);
					}
					break;
			}
		}
	}
}
