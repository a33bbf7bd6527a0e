using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Phone.Tasks;

using TelleFen;
using Tellenex.ArcadeCollection;

// Galaxy Raiders - Main menu dialog box, just controls to choose game type or options, 
// plus a little credit info exchange that also takes place off the front-line Dialog Scene

namespace GalaxyRaiders
{
	/// <summary>
	/// Main menu of the options scene. It opens external tasks itself and hands every other caption
	/// back to the scene.
	/// </summary>
	public class MainMenuDialog : OptionsDialogBase
	{
		// How the dialog looks
		// Buttons are vertical stacked pairs, swapping left-to-right (reading order) for the upper and lower rows
		private const string ColumnOneCaptions = "Rate/|Review,About the|Collection,How To|Play,More|Games";
		/// <summary>
		/// Commas separate buttons and '|' breaks a caption onto two lines. Touch handlers match
		/// each caption with '|' read as a space ("Rate/ Review", "How To Play"). Renaming a
		/// caption means changing those matches here and in OptionsScene.
		/// </summary>
		private const string ColumnTwoCaptions = "Buy|Credits,Controls,Sound,Clear Your|Highscores";
		
		// Constructor - just let DialogBase handle it
		public MainMenuDialog(Scene Owner, CloseHandler CloseAction) : base( Owner, CloseAction )
		{
		}
		
		// Initialize the dialog box - about as much ground as we can cover in a scene-family-independant fashion
		// Captions to attach to the dialog box could live in this function, or the setting of this function could
		// be overridden before iterating the parent Initialize function - early thought is that drawing the captions
		// from a text element is probably the way to go - but this is only a founding pad; there may be games that
		// need more capacity breaking repeated code to create a subclass that will cover 90% of the games collected,
		// or higher-level overrides to put in elements that won't fit in collected games.
		public void Initialize( Texture2D Background, Texture2D ButtonSource, SpriteFont Font )
		{
			// Initialize the basic dialog with Background and Font (Title is nolonger displayed). The background will be
			// usurped by in-scene backgrounds in most, if not all games - using a simple 2x2 element for testing...
			base.Initialize(Background, Font, "Main Menu");
			
			// Credit usage/warnings (CreditInfo1 is a simple "no credit on hand or overdrawn" large message, CreditInfo2 & 3 are small skinny irritations)
			base.AddCaption( "CreditInfo1", Font, "", new Vector2(Constants.ScreenWidth/2f, 710), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, true );
			// The credit lines are stacked 20 pixels apart, starting at 710.
			base.AddCaption( "CreditInfo2", Font, "", new Vector2(Constants.ScreenWidth/2f, 730), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, true );
			base.AddCaption( "CreditInfo3", Font, "", new Vector2(Constants.ScreenWidth/2f, 750), Color.White, 1f, 0.5f, DialogText.Alignment.Centre, true );
						
			// Initialize the Dialog buttons, as a pair of vertical columns.
			base.AddButtonColumn( ColumnOneCaptions, new DialogButton.TouchHandler( HandleButtonTouch ), ButtonSource, Color.White, Font, new Vector2(25, 250) );
			// This keeps a 25-pixel margin for a 120-wide column. A 480-wide screen gives x = 335.
			base.AddButtonColumn( ColumnTwoCaptions, new DialogButton.TouchHandler( HandleButtonTouch ), ButtonSource, Color.White, Font, new Vector2(Constants.ScreenWidth - (25+120), 250) );
		}
		
		// We need to be customized to present any caption & button combinations relevant to the game
		public override void Activate()
		{
			Captions["CreditInfo1"].Text = "";
			Captions["CreditInfo2"].Text = "";
			Captions["CreditInfo3"].Text = "";
			
			// There are three potential display warnings if in your free trial version, first the freeplay warning, followed
			// by out of credit/credit in debt (treated the same), two lines explaining the store's offer, followed by a line
			// warning that the information is out of date because there was no active web link at the carousel...
			if(CreditManager.Freeplay)
				Captions["CreditInfo1"].Text = "FREE PLAY";
			else if(CreditManager.CreditInDebt)
			{
				// Out of credit warning
				Captions["CreditInfo1"].Text = "You currently have no credit";
				Captions["CreditInfo2"].Text = "Select 'Buy Credit' to purchase credit";
			}
			else
				Captions["CreditInfo1"].Text = CreditManager.GameCreditAvailable + " credits available (" + CreditManager.GameCreditAllocated + " allocated)";

			// This can overwrite CreditInfo2, so the web warning replaces the out-of-credit hint
			// when both apply.
			if(CreditManager.UnableToGetWebStats)
			{
				Captions["CreditInfo2"].Text = "No web connection - credit information";
				Captions["CreditInfo3"].Text = "may be out of date. Connect to update";
			}

			// Now the caption display is updated, let the base dialog activate
			base.Activate();
		}
		
		// Check buttons against scene calls
		override protected void HandleButtonTouch(string ButtonPressed)
		{
			switch(ButtonPressed)
			{
				// These three cases launch external tasks without calling Deactivate, so the menu
				// stays open.
				case "Rate/ Review":
					MarketplaceReviewTask WindowsMarketplace = new MarketplaceReviewTask();
					WindowsMarketplace.Show();
					break;
				
				case "Buy Credits":
					WebBrowserTask BuyCreditWeb = new WebBrowserTask();
					// The device ID goes into the query string, so the purchase can be tied to
					// this device.
					BuyCreditWeb.Uri = new Uri("http://www.arcadepublisher.example/arcadecollection/m_BuyCredit.aspx?did=" + Helpers.GetDeviceID() + "&dt=" + "wp" + "&gn=" + "LAC_Raiders");
					BuyCreditWeb.Show();
					break;
					
				case "More Games":
					WebBrowserTask GamesWeb = new WebBrowserTask();
					GamesWeb.Uri = new Uri("http://www.arcadepublisher.example/arcadecollection/mobile/");
					GamesWeb.Show();
					break;

				default:
					// Any other button closes the dialog, handing its caption back to the scene
					Deactivate(ButtonPressed);
					break;
			}
		}
	}
}
