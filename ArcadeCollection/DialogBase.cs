namespace Tellenex.ArcadeCollection
{
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;
 
	/// <summary>
	/// Shared base for the collection's dialogs. It fixes the button size, line height and fade
	/// speed.
	/// </summary>
	public class DialogBase : TelleFen.Dialog
	{
		/// <summary>
		/// Step size used to add or reduce fade amount
		/// </summary>
		protected const float SingleFadeStep = 0.1f;

		/// <summary>
		/// Standardized width for dialog buttons.
		/// </summary>
		protected const int ButtonWidth = 120;

		/// <summary>
		/// Standardized height for dialog buttons.
		/// </summary>
		protected const int ButtonHeight = 80;

        /// <summary>
        /// The height of a single line of text in the dialog
        /// </summary>
        public const float LineHeight = 20f;

		/// <summary>
		/// This may seem like a hack, just a reference to the CreditHandler class.
		/// Why not just have a CreditHandler object passed in when this dialog is
		/// created? This is because the dialog needs it *early* - in this constructor,
		/// when we're internally setting up the size of the stack. Once we know, at this 
		/// point, that we do have to handle credits, then setting this property up prior
		/// to initializing the dialog will allow us to adjust the size of the stack
		/// as needed to acccommodate new elements.
		/// </summary>
		public CreditHandler CreditManager { get; set; }

		/// <summary>
		/// Initializes a new instance of the <see cref="DialogBase"/> class.
		/// </summary>
		/// <param name="Owner">The owner scene containing this dialog</param>
		/// <param name="CloseAction">The action to take upon the dialog being closed</param>
		public DialogBase(Scene Owner, CloseHandler CloseAction)
			: base(Owner, CloseAction)
		{
			// Null means no credit handling. A handler must be assigned before initialization for
			// the stack to grow to fit the credit elements.
			CreditManager = null;
		}

		/// <summary>
		/// Activate the dialog explicitly, resetting appropriate fade values and simply
		/// unhiding the dialog. Underlying object elements such as buttons and text strings
		/// are all contianed in one big array, and the base class can just manipulate them
		/// all in one go.
		/// </summary>
		public override void Activate()
		{
			// The fade step is set on every activation, so any change a subclass makes is reset
			// here. At 0.1 per step, a full fade across 0 to 1 takes ten steps.
			base.FadeStep = SingleFadeStep;
			base.Activate();
		}
	}
}
