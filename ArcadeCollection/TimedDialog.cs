namespace Tellenex.ArcadeCollection
{
	using System;
	using Microsoft.Xna.Framework;
	using Microsoft.Xna.Framework.Graphics;
	using TelleFen;
 

	public class TimedDialog : DialogBase
	{
		/// <summary>
		/// Time this dialog to automatically remove itself after a set period.
		/// User gets one chance to notice it and the that's it.
		/// </summary>
		private int _TimerExpiryInUpdates;

		/// <summary>
		/// Clearing this pauses the countdown without resetting it.
		/// </summary>
		protected bool TimerRunning { get; set; }

		/// <summary>
		/// Local countdown timer for this dialog
		/// </summary>
		private int _Timer;

		/// <summary>
		/// Initializes a new instance of the <see cref="TimedDialog"/> class.
		/// </summary>
		/// <param name="Owner">The owner scene containing this dialog</param>
		/// <param name="CloseAction">The action to take upon the dialog being closed</param>
		/// <param name="Lifespan">Number of updates for the dialog to be visible</param>
		public TimedDialog(
			Scene Owner,
			CloseHandler CloseAction,
			int Lifespan)
			: base(Owner, CloseAction)
		{
			_TimerExpiryInUpdates = Lifespan;
			TimerRunning = true;
		}

		public override void Update()
		{
			if (State == Dialog.DialogState.Displaying && TimerRunning)
			{
				// The count is clamped at expiry. A Lifespan of zero or less matches on the first
				// displayed update, so the dialog closes at once.
				_Timer = Math.Min(_Timer + 1, _TimerExpiryInUpdates);
				if (_Timer == _TimerExpiryInUpdates)
				{
					// "SYS_Timer" tells the close handler the dialog expired rather than a button
					// being pressed.
					Deactivate("SYS_Timer");
				}
			}

			base.Update();
		}

		public override void Activate()
		{
			// Reset before base.Activate so every showing gets the full lifespan.
			_Timer = 0;
			base.Activate();
		}
	}
}
